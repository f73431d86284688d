/*
 * Estimates position by posting nearby WiFi access points, read from NetworkManager over the
 * system D-Bus, to the BeaconDB geolocate endpoint with IP lookup allowed. The reply is then
 * wrapped in a Geoposition. A D-Bus error ends the scan early but keeps the networks already
 * collected, so the request still goes out, with IP only if the list is empty. HTTP failures,
 * timeouts and missing location fields surface as exceptions from locate.
 */
using Acheron;
using Tmds.DBus.Protocol;
using System.Linq;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Windows.Devices.Geolocation;

// BeaconDB: nearby WiFi networks plus the requester's IP in, position out, sent only on request
static class NetworkLocation
{
    const string endpoint = "https://api.beacondb.net/v1/geolocate",
        networkManager = "org.freedesktop.NetworkManager";

    /// <summary>
    /// A single shared client whose user agent carries the app version.
    /// </summary>
    static readonly HttpClient http = client();

    static HttpClient client()
    {
        HttpClient client = new();
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mitra/" + IxvoTia.Daltalia.version + " (Linux)");
        return client;
    }

    public static async Task<Geoposition> locate(TimeSpan timeout)
    {
        using CancellationTokenSource limit = new(timeout > TimeSpan.FromSeconds(1) ? timeout : TimeSpan.FromSeconds(1));
        // Networks are an optimisation only: a failing scan (sandbox without privileges) degrades to IP accuracy
        JsonArray networks = await accessPoints();
        JsonObject body = new()
        {
            ["considerIp"] = true
        };
        // An empty list leaves out wifiAccessPoints, so the request relies on the IP alone.
        if (networks.Count > 0)
            body["wifiAccessPoints"] = networks;
        using HttpResponseMessage response = await http.PostAsync(endpoint,
            new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"), limit.Token);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"BeaconDB has no location ({(int)response.StatusCode})");
        await using Stream stream = await response.Content.ReadAsStreamAsync(limit.Token);
        using JsonDocument document = await JsonDocument.ParseAsync(stream, cancellationToken: limit.Token);
        JsonElement root = document.RootElement,
            position = root.GetProperty("location");
        double latitude = position.GetProperty("lat").GetDouble(),
            longitude = position.GetProperty("lng").GetDouble(),
            accuracy = root.TryGetProperty("accuracy", out JsonElement raw) ? raw.GetDouble() : double.NaN;
        // WiFi when networks were sent and no fallback was reported, else IP
        PositionSource source = networks.Count > 0 && !root.TryGetProperty("fallback", out _) ? PositionSource.WiFi : PositionSource.IPAddress;
        Geopoint point = new(new BasicGeoposition()
        {
            Latitude = latitude,
            Longitude = longitude
        });
        // Fields that the service does not supply are passed as null, and the timestamp is the
        // moment of the reply.
        return new(new Geocoordinate(latitude, longitude, accuracy, DateTimeOffset.UtcNow, point, null, null, null, null, source, null, null), null, null);
    }

    static async Task<JsonArray> accessPoints()
    {
        JsonArray networks = [];
        DBusConnection bus = await Bus.system;
        if (bus is null)
            return networks; // No NetworkManager: IP only
        try
        {
            foreach (string device in await paths(bus, "/org/freedesktop/NetworkManager", networkManager, "GetDevices"))
            {
                if (await Bus.property(networkManager, device, networkManager + ".Device", "DeviceType") is not VariantValue type || type.GetUInt32() != 2)
                    continue; // WiFi devices only
                foreach (string path in await paths(bus, device, networkManager + ".Device.Wireless", "GetAllAccessPoints"))
                {
                    // Reads all AccessPoint properties in one Properties.GetAll call per access
                    // point.
                    Dictionary<string, VariantValue> properties = await bus.CallMethodAsync(getAll(bus, path, networkManager + ".AccessPoint"),
                        static (message, _) => message.GetBodyReader().ReadDictionaryOfStringToVariantValue());
                    if (!properties.TryGetValue("HwAddress", out VariantValue address))
                        continue;
                    string mac = address.GetString();
                    // Seventeen characters is the colon-separated form of six octets, such as
                    // "aa:bb:cc:dd:ee:ff".
                    if (mac is null || mac.Length != 17)
                        continue; // No usable address
                    // The SSID bytes are decoded as UTF-8 and the suffix is compared
                    // case-sensitively.
                    if (properties.TryGetValue("Ssid", out VariantValue ssid) && Encoding.UTF8.GetString(ssid.GetArray<byte>()).EndsWith("_nomap", StringComparison.Ordinal))
                        continue; // Network that asked not to be mapped
                    JsonObject entry = new()
                    {
                        ["macAddress"] = mac.ToLowerInvariant()
                    };
                    if (properties.TryGetValue("Strength", out VariantValue strength))
                        entry["signalStrength"] = strength.GetByte() / 2 - 100; // 0-100 quality scale to dBm
                    if (properties.TryGetValue("Frequency", out VariantValue frequency))
                        entry["frequency"] = frequency.GetUInt32(); // MHz
                    networks.Add(entry);
                }
            }
        }
        catch (DBusExceptionBase)
        {
            // No usable NetworkManager, or the scan is allowed to fail; IP only
        }
        return networks;
    }

    // Object paths of an array-returning method
    static Task<string[]> paths(DBusConnection bus, string path, string @interface, string method)
    {
        using MessageWriter writer = bus.GetMessageWriter();
        // Calls a method on the NetworkManager service at the given object path and returns the
        // object paths in its reply as strings.
        writer.WriteMethodCallHeader(networkManager, path, @interface, method);
        return bus.CallMethodAsync(writer.CreateMessage(), static (message, _) => message.GetBodyReader().ReadArrayOfObjectPath().Select(static item => item.ToString()).ToArray());
    }

    static MessageBuffer getAll(DBusConnection bus, string path, string @interface)
    {
        using MessageWriter writer = bus.GetMessageWriter();
        // The Properties interface takes the name of the interface whose properties are wanted as
        // its single string argument.
        writer.WriteMethodCallHeader(networkManager, path, "org.freedesktop.DBus.Properties", "GetAll", "s");
        writer.WriteString(@interface);
        return writer.CreateMessage();
    }
}

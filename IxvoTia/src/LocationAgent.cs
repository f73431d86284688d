/*
 * Answers a "read" command with the device's position, asking the shared location observer for a
 * fresh fix and then adding the current place name. A name alone still completes; the command
 * fails only when neither a fix nor a name is available.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Acheron;
using Windows.Devices.Geolocation;

namespace IxvoTia;

public class LocationAgent : TodoAgent
{
    public string type => "location";
    public PermissionType? permissionType => PermissionType.location;

    public async Task<TodoResult> execute(string action, Dictionary<string, string> command)
    {
        // Any action other than "read" fails at once, before any location request is made.
        if (action != "read") return TodoResult.failed("Unknown location action: " + action);

        var response = new Dictionary<string, string>();
        var coordinate = await Observers.location.requestFreshLocation(10);
        if (coordinate != null)
        {
            response["latitude"] = text(coordinate.Point.Position.Latitude);
            response["longitude"] = text(coordinate.Point.Position.Longitude);
            response["altitude"] = text(coordinate.Point.Position.Altitude);
            response["horizontal_accuracy"] = text(coordinate.Accuracy);
            // The timestamp is added only when the observer holds one, and its literal 'Z' marks
            // the text as UTC.
            if (Observers.location.locationUpdateTimestamp is { } timestamp)
                response["timestamp"] = timestamp.instant.ToString(
                    "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            await Task.Delay(750);
        }

        var name = Observers.location.currentLocationName;
        if (name != null)
        {
            response["location_name"] = name;
        }

        if (response.Count == 0) return TodoResult.failed("No location data available");
        return TodoResult.completed(response);
    }

    /// <summary>
    /// The "R" format with invariant culture writes a value that parses back to the same double and
    /// always uses '.' as the decimal point.
    /// </summary>
    private static string text(double value)
        => value.ToString("R", CultureInfo.InvariantCulture);
}

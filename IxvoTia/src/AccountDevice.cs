/*
 * Models the devices enrolled on an account and builds them from a loosely typed row dictionary.
 * fromRow goes down from body to permissions, turns each entry of the devices map into an
 * AccountDevice using the entry's key as its id, and reads the primary device id and vault key id
 * from the same permissions level. device classifies each report into a Kind and copies the vault
 * key fields as read.
 */
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// A device enrolled on the account, with the vault key material stored for it.
public sealed record AccountDevice(
    string id,
    string name,
    string platform,
    AccountDevice.Kind kind,
    Date? lastSeen,
    string vaultPublicKey,
    string vaultKeyId,
    string vaultKeyBox,
    string vaultKeyBoxKid)
{
    public enum Kind { phone, tablet, computer }
}

/// The devices, primary device id and vault key id read from a row's `body.permissions`.
public sealed class UserDeviceProbe
{
    public readonly IReadOnlyList<AccountDevice> devices;
    public readonly string? primaryDeviceId;
    public readonly string? vaultKeyId;

    public UserDeviceProbe(IReadOnlyList<AccountDevice> devices, string? primaryDeviceId, string? vaultKeyId)
    {
        this.devices = devices;
        this.primaryDeviceId = primaryDeviceId;
        this.vaultKeyId = vaultKeyId;
    }

    public static UserDeviceProbe fromRow(Dictionary<string, object> atts)
    {
        // When this chain yields null, the fallbacks below give an empty device list and null ids
        // rather than throwing.
        var permissions = atts.map("body")?.map("permissions");
        var devices = permissions
            ?.map("devices")
            ?.Select(entry => entry.Value is Dictionary<string, object> report ? device(entry.Key, report) : null)
            .OfType<AccountDevice>()
            .ToList() ?? new List<AccountDevice>();
        return new UserDeviceProbe(devices, permissions?.@string("primary_device_id"), permissions?.@string("vault_key_id"));
    }

    /// An explicit `is_phone` wins; without it the `platform` tag decides.
    static AccountDevice device(string id, Dictionary<string, object> report)
    {
        var platform = report.@string("platform") ?? "";
        var name = report.@string("device_name") ?? "";
        // Examples: an "ios" device named "My iPad" gives false and falls through to tablet. An
        // "android" device gives phone. A "windows" device with is_phone false gives computer. An
        // empty platform gives tablet.
        var kind = (report.@bool("is_phone") ?? (platform == "ios" ? !name.Contains("ipad", System.StringComparison.OrdinalIgnoreCase) : platform == "android"))
            ? AccountDevice.Kind.phone
            : (platform == "macos" || platform == "windows" || platform == "linux") ? AccountDevice.Kind.computer
            : AccountDevice.Kind.tablet;
        return new AccountDevice(
            id,
            name,
            platform,
            kind,
            report.date("last_seen_at"),
            report.@string("vault_public_key"),
            report.@string("vault_key_id"),
            report.@string("vault_key_box"),
            report.@string("vault_key_box_kid"));
    }
}

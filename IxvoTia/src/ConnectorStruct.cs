/*
 * Converts connector records and their credential envelopes between typed records and
 * dictionaries. ConnectorStruct.toRow and fromRow map between a snake_case row and the record, and
 * they hand the nested body to ConnectorBody's JSON methods. fromRow returns null when any
 * required string or either timestamp cannot be read. ConnectorCredentialEnvelope does the same
 * job for a JSON object with camelCase keys, but each of its members is optional and absent values
 * are left out rather than written as null.
 */
using Acheron;

namespace IxvoTia;

public sealed record ConnectorStruct
{
    public required string id { get; set; }
    public required string userId { get; set; }
    public required string provider { get; set; }
    public string? externalAccountId { get; set; }
    public required string status { get; set; }
    public required string toolReads { get; set; }
    public required string toolWrites { get; set; }
    public string? authorizationHandoffHash { get; set; }
    public Date? authorizationExpiresAt { get; set; }
    public Date? authorizationConsumedAt { get; set; }
    public required ConnectorBody body { get; set; }
    public required Date createdAt { get; set; }
    public required Date updatedAt { get; set; }

    /// <summary>
    /// The body is serialized through ConnectorBody.toJSON, so the row holds a nested dictionary,
    /// while the three authorization columns are written even when null.
    /// </summary>
    public Dictionary<string, object> toRow() => new()
    {
        ["id"] = id,
        ["user_id"] = userId,
        ["provider"] = provider,
        ["external_account_id"] = externalAccountId,
        ["status"] = status,
        ["tool_reads"] = toolReads,
        ["tool_writes"] = toolWrites,
        ["authorization_handoff_hash"] = authorizationHandoffHash,
        ["authorization_expires_at"] = authorizationExpiresAt,
        ["authorization_consumed_at"] = authorizationConsumedAt,
        ["body"] = body.toJSON(),
        ["created_at"] = createdAt,
        ["updated_at"] = updatedAt,
    };

    public static ConnectorStruct? fromRow(Dictionary<string, object?> atts)
    {
        var idValue = Structs.str(Structs.@field(atts, "id"));
        if (idValue is null) return null;
        var userIdValue = Structs.str(Structs.@field(atts, "user_id", "userId"));
        if (userIdValue is null) return null;
        var providerValue = Structs.str(Structs.@field(atts, "provider"));
        if (providerValue is null) return null;
        var statusValue = Structs.str(Structs.@field(atts, "status"));
        if (statusValue is null) return null;
        var toolReadsValue = Structs.str(Structs.@field(atts, "tool_reads", "toolReads"));
        if (toolReadsValue is null) return null;
        var toolWritesValue = Structs.str(Structs.@field(atts, "tool_writes", "toolWrites"));
        if (toolWritesValue is null) return null;
        // A body that is missing or is not a Dictionary<string, object?> falls back to an empty
        // dictionary instead of rejecting the row, so ConnectorBody.fromJSON always receives a
        // dictionary and the body never causes a null return here.
        var bodyValue = ConnectorBody.fromJSON(Structs.@field(atts, "body") as Dictionary<string, object?> ?? []);
        if (Structs.date(Structs.@field(atts, "created_at", "createdAt")) is not { } createdAtValue) return null;
        if (Structs.date(Structs.@field(atts, "updated_at", "updatedAt")) is not { } updatedAtValue) return null;
        // The authorization hash and both authorization dates are optional, so values that cannot
        // be read become null instead of rejecting the row.
        return new()
        {
            id = idValue,
            userId = userIdValue,
            provider = providerValue,
            externalAccountId = Structs.str(Structs.@field(atts, "external_account_id", "externalAccountId")),
            status = statusValue,
            toolReads = toolReadsValue,
            toolWrites = toolWritesValue,
            authorizationHandoffHash = Structs.str(Structs.@field(atts, "authorization_handoff_hash", "authorizationHandoffHash")),
            authorizationExpiresAt = Structs.date(Structs.@field(atts, "authorization_expires_at", "authorizationExpiresAt")),
            authorizationConsumedAt = Structs.date(Structs.@field(atts, "authorization_consumed_at", "authorizationConsumedAt")),
            body = bodyValue,
            createdAt = createdAtValue,
            updatedAt = updatedAtValue,
        };
    }
}

/// <summary>
/// Every member is nullable, so an envelope can be built or parsed with any subset of its seven
/// values.
/// </summary>
public sealed record ConnectorCredentialEnvelope
{
    public int? version { get; set; }
    public string? algorithm { get; set; }
    public string? keyId { get; set; }
    public string? wrappedKey { get; set; }
    public string? iv { get; set; }
    public string? ciphertext { get; set; }
    public string? authTag { get; set; }

    /// <summary>
    /// Only members that are set are written: an envelope with version 1 and only ciphertext set
    /// yields exactly two keys, version and ciphertext, and an envelope with every member null
    /// yields an empty dictionary.
    /// </summary>
    public Dictionary<string, object> toJSON()
    {
        Dictionary<string, object> values = [];
        if (version is { } versionValue) values["version"] = versionValue;
        if (algorithm is not null) values["algorithm"] = algorithm;
        if (keyId is not null) values["keyId"] = keyId;
        if (wrappedKey is not null) values["wrappedKey"] = wrappedKey;
        if (iv is not null) values["iv"] = iv;
        if (ciphertext is not null) values["ciphertext"] = ciphertext;
        if (authTag is not null) values["authTag"] = authTag;
        return values;
    }

    /// <summary>
    /// Never returns null despite the nullable return type, and an empty input gives an envelope
    /// with every member null. Multi-word keys are read in camelCase or snake_case, but toJSON
    /// writes only camelCase, so a snake_case input comes back out in camelCase.
    /// </summary>
    public static ConnectorCredentialEnvelope? fromJSON(Dictionary<string, object?> atts)
    {
        return new()
        {
            version = Structs.integer(Structs.@field(atts, "version")),
            algorithm = Structs.str(Structs.@field(atts, "algorithm")),
            keyId = Structs.str(Structs.@field(atts, "keyId", "key_id")),
            wrappedKey = Structs.str(Structs.@field(atts, "wrappedKey", "wrapped_key")),
            iv = Structs.str(Structs.@field(atts, "iv")),
            ciphertext = Structs.str(Structs.@field(atts, "ciphertext")),
            authTag = Structs.str(Structs.@field(atts, "authTag", "auth_tag")),
        };
    }
}

/*
 * Adds name, browser and template helpers to VaultEntryKind through an extension block. It also
 * parses raw kind names back into the enum and turns a labelled vault field into a JSON-ready
 * dictionary. rawValue uses the enum member name, so from(kind.rawValue) returns the same kind for
 * each of the nine names that from accepts.
 */
using System.Collections.Generic;

namespace IxvoTia;

public static class VaultEntryKindExtensions
{
    extension(VaultEntryKind kind)
    {
        public string rawValue => kind.ToString();

        // Only these five kinds count; login, creditCard, apiCredential and secureNote give false.
        public bool forBrowser => kind is VaultEntryKind.identity or VaultEntryKind.bankAccount
            or VaultEntryKind.driversLicense or VaultEntryKind.passport or VaultEntryKind.socialSecurityNumber;

        // Each access builds a new list, so a caller can change it without affecting others. Kinds
        // not listed, such as login, creditCard and secureNote, get an empty list.
        public List<string> templateKeys => kind switch
        {
            VaultEntryKind.identity => new() { "firstName", "lastName", "email", "phone", "address", "address2", "city", "region", "postalCode", "country", "birthDate" },
            VaultEntryKind.bankAccount => new() { "bankName", "accountHolder", "routingNumber", "accountNumber", "iban", "swift" },
            VaultEntryKind.driversLicense => new() { "fullName", "licenseNumber", "region", "country", "birthDate", "issueDate", "expiryDate" },
            VaultEntryKind.passport => new() { "fullName", "passportNumber", "country", "nationality", "birthDate", "issueDate", "expiryDate", "knownTravelerNumber" },
            VaultEntryKind.socialSecurityNumber => new() { "fullName", "ssn" },
            VaultEntryKind.apiCredential => new() { "website", "username", "apiKey" },
            _ => new(),
        };
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "Login" or an unknown name yields null instead of
    /// throwing.
    /// </summary>
    public static VaultEntryKind? from(string raw) => raw switch
    {
        "login" => VaultEntryKind.login,
        "creditCard" => VaultEntryKind.creditCard,
        "identity" => VaultEntryKind.identity,
        "bankAccount" => VaultEntryKind.bankAccount,
        "driversLicense" => VaultEntryKind.driversLicense,
        "passport" => VaultEntryKind.passport,
        "socialSecurityNumber" => VaultEntryKind.socialSecurityNumber,
        "apiCredential" => VaultEntryKind.apiCredential,
        "secureNote" => VaultEntryKind.secureNote,
        _ => null,
    };
}

public sealed record VaultField(string label, string value, string? key = null)
{
    public Dictionary<string, object?> toJSON()
    {
        var dictionary = new Dictionary<string, object?> { ["label"] = label, ["value"] = value };
        // The key entry is left out, not written as null, so VaultField("Note", "x") serializes to
        // only label and value.
        if (key is not null) dictionary["key"] = key;
        return dictionary;
    }
}

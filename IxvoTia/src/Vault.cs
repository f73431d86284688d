/*
 * Holds one vault entry's columns and checks them against the rules for its kind. It also converts
 * an entry to and from a string-keyed dictionary that uses the same property names in both
 * directions. VaultEntry.fromJSON rebuilds an entry from that dictionary and returns null when the
 * kind value is not recognised. isValid picks its checks by kind, and card entries use the card
 * number, expiry and security-code checks, which are also exposed on their own. VaultItem adds an
 * id, a name, a rank and timestamps to an entry, and uses them for list order, same-kind or
 * same-site matching, and the shown name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// A single vault entry. The kind decides which of the columns are
    /// meaningful and how the entry is validated.
    /// </summary>
    public sealed record VaultEntry
    {
        public VaultEntryKind kind { get; set; }
        public string username { get; set; }
        public string secret { get; set; }
        public string note { get; set; }
        public string origin { get; set; }
        public List<string> signInOrigins { get; set; }
        public List<VaultField> fields { get; set; }
        public string cardholderName { get; set; }
        public string cardNumber { get; set; }
        public string expiryMonth { get; set; }
        public string expiryYear { get; set; }
        public string securityCode { get; set; }

        public VaultEntry(
            string username = "",
            string secret = "",
            string note = "",
            string origin = "",
            List<string>? signInOrigins = null,
            List<VaultField>? fields = null,
            VaultEntryKind kind = VaultEntryKind.login,
            string cardholderName = "",
            string cardNumber = "",
            string expiryMonth = "",
            string expiryYear = "",
            string securityCode = "")
        {
            this.kind = kind;
            this.username = username;
            this.secret = secret;
            this.note = note;
            this.origin = origin;
            // Missing lists become empty lists, so hasFieldValue, isValid and toJSON can enumerate
            // them without null checks.
            this.signInOrigins = signInOrigins ?? new List<string>();
            this.fields = fields ?? new List<VaultField>();
            this.cardholderName = cardholderName;
            this.cardNumber = cardNumber;
            this.expiryMonth = expiryMonth;
            this.expiryYear = expiryYear;
            this.securityCode = securityCode;
        }

        /// <summary>
        /// Keeps only ASCII digits, so "4111-1111 1111 1111" becomes "4111111111111111".
        /// </summary>
        public string normalizedCardNumber =>
            new string(cardNumber.Where(Char.IsAsciiDigit).ToArray());

        /// <summary>
        /// Shows the last four digits, or all of them when there are fewer. Math.Max keeps the
        /// Substring start from going negative, so an empty number yields just the bullet prefix.
        /// </summary>
        public string maskedCardNumber =>
            "•••• " + normalizedCardNumber.Substring(Math.Max(0, normalizedCardNumber.Length - 4));

        /// <summary>A storable entry needs a non-empty username, secret, card, or field value.</summary>
        public bool isValid
        {
            get
            {
                // A login's secret is not trimmed, so a secret made only of spaces still counts. A
                // card needs all four checks to pass. For a social security number, only the first
                // field keyed "ssn" is read, and it needs exactly nine ASCII digits with other
                // characters ignored, so "123-45-6789" passes. Any other kind only needs a
                // non-blank field.
                return kind switch
                {
                    VaultEntryKind.login =>
                        username.Trim().Length > 0
                            || secret.Length > 0
                            || hasFieldValue,
                    VaultEntryKind.creditCard =>
                        cardholderName.Trim().Length > 0
                            && cardNumberIsValid
                            && expiryIsValid
                            && securityCodeIsValid,
                    VaultEntryKind.secureNote =>
                        note.Trim().Length > 0
                            || hasFieldValue,
                    VaultEntryKind.socialSecurityNumber =>
                        fields.FirstOrDefault(saved => saved.key == "ssn")
                            is { } ssn
                            && ssn.value.Count(Char.IsAsciiDigit) == 9,
                    _ => hasFieldValue,
                };
            }
        }

        /// <summary>
        /// Fields whose values are only whitespace do not count as content.
        /// </summary>
        private bool hasFieldValue =>
            fields.Any(saved => saved.value.Trim().Length > 0);

        /// <summary>
        /// A PAN is 12–19 digits, not a single repeated digit, and satisfies
        /// the Luhn checksum. Keep this independent of entry dispatch so the UI
        /// can give a precise validation message for a bad number.
        /// </summary>
        public bool cardNumberIsValid
        {
            get
            {
                var digits = normalizedCardNumber.Select(digit => digit - '0').ToList();
                // The raw number may contain only ASCII digits, spaces and hyphens, so letters
                // cause a rejection instead of being stripped. A single repeated digit such as
                // sixteen zeros is rejected even though it passes Luhn.
                if (
                    !cardNumber.All(c => Char.IsAscii(c)
                        && (Char.IsDigit(c) || c == ' ' || c == '-'))
                    || digits.Count < 12
                    || digits.Count > 19
                    || digits.Distinct().Count() <= 1
                )
                    return false;
                var sum = 0;
                // This is the Luhn sum. It walks from the rightmost digit and doubles every second
                // one, subtracting 9 from any doubled value over 9. For "4111111111111111", the
                // eight undoubled 1s give 8, the seven doubled 1s give 14 and the doubled 4 gives
                // 8, for a total of 30, so the number is valid.
                for (var index = 0; index < digits.Count; index++)
                {
                    var digit = digits[digits.Count - 1 - index] * (index % 2 == 1 ? 2 : 1);
                    sum += digit > 9 ? digit - 9 : digit;
                }
                return sum % 10 == 0;
            }
        }

        public bool expiryIsValid
        {
            get
            {
                // The month goes through int.TryParse, so "1" and "01" both pass. The year must be
                // exactly four characters within 2000–2099, so "25" fails. The date is not
                // compared with the current date.
                return int.TryParse(expiryMonth, out var month)
                    && month >= 1
                    && month <= 12
                    && expiryYear.Length == 4
                    && int.TryParse(expiryYear, out var year)
                    && year >= 2000 && year <= 2099;
            }
        }

        /// <summary>
        /// An empty code counts as valid, which makes the code optional. Otherwise it must be 3 or
        /// 4 digits.
        /// </summary>
        public bool securityCodeIsValid =>
            securityCode.Length == 0
                || (securityCode.Length >= 3 && securityCode.Length <= 4 && securityCode.All(Char.IsDigit));

        /// <summary>The document form of the entry, one property per column.</summary>
        public Dictionary<string, object?> toJSON()
        {
            // The kind is written as its raw value, and each field is written through its own
            // toJSON. The keys match those that fromJSON reads.
            return new Dictionary<string, object?>
            {
                ["kind"] = kind.rawValue,
                ["username"] = username,
                ["secret"] = secret,
                ["note"] = note,
                ["origin"] = origin,
                ["signInOrigins"] = signInOrigins,
                ["fields"] = fields
                    .Select(@field => (object?)@field.toJSON())
                    .ToList(),
                ["cardholderName"] = cardholderName,
                ["cardNumber"] = cardNumber,
                ["expiryMonth"] = expiryMonth,
                ["expiryYear"] = expiryYear,
                ["securityCode"] = securityCode,
            };
        }

        public static VaultEntry? fromJSON(Dictionary<string, object?> json)
        {
            // A missing kind defaults to login. A kind that is present but not recognised makes
            // the whole entry unreadable, so the method returns null.
            var kind = VaultEntryKind.login;
            if (json.@string("kind") is { } rawKind)
            {
                if (VaultEntryKindExtensions.@from(rawKind) is { } decoded)
                    kind = decoded;
                else
                    return null;
            }
            return new VaultEntry(
                username: json.@string("username") ?? "",
                secret: json.@string("secret") ?? "",
                note: json.@string("note") ?? "",
                origin: json.@string("origin") ?? "",
                signInOrigins: json.strings("signInOrigins"),
                fields: (json.maps("fields") ?? new List<Dictionary<string, object?>>())
                    .Select(atts =>
                        atts.@string("label") is { } label
                        && atts.@string("value") is { } value
                            ? new VaultField(label: label, value: value, key: atts.@string("key"))
                            : null)
                    .OfType<VaultField>()
                    .ToList(),
                kind: kind,
                cardholderName: json.@string("cardholderName") ?? "",
                cardNumber: json.@string("cardNumber") ?? "",
                expiryMonth: json.@string("expiryMonth") ?? "",
                expiryYear: json.@string("expiryYear") ?? "",
                securityCode: json.@string("securityCode") ?? ""
            );
        }
    }

    // MARK: - VaultItem

    /// <summary>
    /// A named vault entry with its ordering rank and timestamps.
    /// </summary>
    public sealed record VaultItem(
        string id,
        string name,
        VaultEntry entry,
        Acheron.Date? updatedAt,
        int? rank = null,
        Acheron.Date? createdAt = null
    )
    {
        /// <summary>
        /// Redeclaring the property makes it settable after construction. The id, rank and
        /// createdAt keep their positional init-only form.
        /// </summary>
        public string name { get; set; } = name;

        public VaultEntry entry { get; set; } = entry;

        public Acheron.Date? updatedAt { get; set; } = updatedAt;

        /// <summary>
        /// Two items compete when they are of the same kind; for logins they
        /// must also belong to the same site.
        /// </summary>
        public bool competes(VaultItem other)
        {
            // Entries of different kinds never compete. Logins compete only when their origins are
            // the same site, and any two entries of another shared kind always compete.
            if (entry.kind != other.entry.kind) return false;
            return entry.kind switch
            {
                VaultEntryKind.login => VaultSites.sameSite(entry.origin, other.entry.origin),
                _ => true,
            };
        }

        /// <summary>
        /// The item list's display order: by rank, then oldest first.
        /// </summary>
        public static List<VaultItem> ranked(IEnumerable<VaultItem> items)
        {
            // A missing rank sorts last, and within a rank a missing createdAt sorts after dated
            // items. OrderBy is stable, so full ties keep their input order. For example, ranks 2,
            // none and 1 come out as 1, 2, none.
            return items
                .OrderBy(item => item.rank ?? int.MaxValue)
                .ThenBy(item => item.createdAt?.timeIntervalSince1970 ?? double.MaxValue)
                .ToList();
        }

        public string displayName
        {
            get
            {
                if (entry.kind == VaultEntryKind.login
                    && Uri.TryCreate(entry.origin, UriKind.Absolute, out var url)
                    && url.Host.Length > 0)
                {
                    var domain = url.Host;
                    // The prefix check is ordinal — a culture-aware StartsWith
                    // disagrees on some characters.
                    return domain.StartsWith("www.", StringComparison.Ordinal)
                        ? domain.Substring(4)
                        : domain;
                }
                return name;
            }
        }
    }

    // MARK: - VaultRow

    public sealed record VaultRow(
        string id,
        string name,
        VaultBody body,
        VaultEntry entry);
}

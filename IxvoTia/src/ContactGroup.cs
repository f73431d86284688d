using System.Text.RegularExpressions;

namespace IxvoTia;

public class ContactDeviceMetadata(string sourceContactId, string phoneLabel, int phoneOrder)
{
    public readonly string sourceContactId = sourceContactId;
    public readonly string phoneLabel = phoneLabel;
    public readonly int phoneOrder = phoneOrder;
}

public static class ContactCardRows
{
    /// The label/value rows shown for a contact card.
    public static List<(string label, string value)> detailRows(this ContactCard card)
    {
        // Null parts are skipped, so a card with only a department shows just that.
        string company = string.Join(", ", new[] { card.organization, card.department }
            .OfType<string>());

        List<(string label, string value)> rows = [];
        if (card.nickname is { } nickname) rows.Add(("Nickname".localized, nickname));
        if (company.Length > 0) rows.Add(("Company".localized, company));
        if (card.jobTitle is { } title) rows.Add(("Job Title".localized, title));
        // Birthday comes before other dates so it keeps a fixed position in the rows.
        if (card.birthday is { } birthday) rows.Add(("Birthday".localized, birthday.displayText()));

        rows.AddRange(
            (card.dates ?? []).Select(date =>
                (date.label ?? "Date".localized, date.displayText())));
        rows.AddRange(
            (card.postalAddresses ?? []).Select(address =>
                (address.label ?? "Address".localized, formatted(address))));
        rows.AddRange(
            (card.relations ?? []).Select(relation =>
                (relation.label ?? "Relation".localized, relation.name ?? "")));
        rows.AddRange(
            (card.urls ?? []).Select(url =>
                (url.label ?? "Website".localized, url.url ?? "")));
        rows.AddRange(
            (card.profiles ?? []).Select(profile =>
                (profile.service ?? "Profile".localized, profile.username ?? profile.url ?? "")));
        return rows;
    }

    /// The long date without the weekday in the app's locale. Invalid dates
    /// (e.g. Feb 30) render empty rather than throwing.
    public static string displayText(this ContactDate date)
    {
        // Day and month are required; without them nothing is shown.
        if (date.month is not {} month || date.day is not {} day) return "";
        var culture = Daltalia.appLocale;
        System.DateTime dateValue;
        // Year 2000 stands in for a year-less date because it is a leap year, so Feb 29 stays
        // valid.
        try { dateValue = new System.DateTime(date.year ?? 2000, month, day); }
        catch (System.ArgumentOutOfRangeException) { return ""; }
        // Year-less dates use the month/day pattern.
        if (date.year is null) return dateValue.ToString("M", culture);
        // Strips the weekday token and its adjoining comma or spaces from the culture's long
        // pattern, e.g. "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy".
        string pattern = Regex.Replace(culture.DateTimeFormat.LongDatePattern, @"dddd[,\s]*|[,\s]*dddd", "");
        return dateValue.ToString(pattern, culture);
    }

    /// Joins the address parts that are present on one line.
    private static string formatted(ContactPostalAddress address)
    {
        return string.Join(", ", new[] {
            address.street?.Replace("\n", ", "),
            address.city,
            address.state,
            address.postalCode,
            address.country
        }.OfType<string>());
    }
}

public class ContactGroup
{
    // Grouping key of the first contact after sorting.
    public readonly string id;
    public readonly List<Contact> contacts;
    /// <summary>
    /// Safe to index because the constructor rejects an empty list.
    /// </summary>
    public Contact primaryContact => contacts[0];
    public string displayName => primaryContact.displayName;

    /// <summary>
    /// Ties on update time are broken by iden so the chosen newest contact is stable.
    /// </summary>
    private IEnumerable<Contact> newestFirst => contacts
        .OrderByDescending(contact => contact.updatedAt)
        .ThenBy(contact => contact.iden, StringComparer.Ordinal);

    public IntroductionPreferenceStruct? introduction =>
        newestFirst.Select(contact => contact.raw.body.introduction)
                   .OfType<IntroductionPreferenceStruct>()
                   .FirstOrDefault();

    /// The user's own long-term memory sentence about this person, taken from the
    /// newest contact in the group that has one.
    public string newestMeaningfulLongTermMemory =>
        newestFirst.Select(contact => contact.raw.body.memory)
                   .Select(memory => meaningfulLongTermMemory(DaltaliaAPI.memoryString(memory)))
                   .OfType<string>()
                   .FirstOrDefault() ?? "";

    public List<InboundRoadStruct> inboundRoads =>
        newestFirst.Select(contact => contact.raw.body.inboundRoads)
                   .OfType<List<InboundRoadStruct>>()
                   .FirstOrDefault() ?? [];

    /// Union of the grouped contacts' emails.
    public List<string> emails => contacts.SelectMany(contact => contact.emails).Distinct().ToList();

    /// The newest contact card in the group.
    public ContactCard? card => newestFirst.Select(contact => contact.card).OfType<ContactCard>().FirstOrDefault();

    public ContactGroup(List<Contact> contacts)
    {
        if (contacts.Count == 0) throw new System.ArgumentException("A ContactGroup needs a contact.");
        // Ordered by phone order, then by phone number.
        this.contacts = contacts.OrderBy(contact => contact.phoneOrder ?? int.MaxValue)
            .ThenBy(contact => contact.phoneNo, StringComparer.Ordinal)
            .ToList();
        // The id follows the sorted order, so it is the same whatever order the contacts were
        // passed in.
        id = this.contacts[0].groupingKey;
    }

    private static string? meaningfulLongTermMemory(string context)
    {
        if (string.IsNullOrWhiteSpace(context)) return null;
        // Placeholders such as null or empty collections are not a real summary.
        static string noWhitespace(string s) => new(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
        // Whitespace and case are ignored, so " [ ] " or "NULL" also count as placeholders.
        string normalized = noWhitespace(context.ToLowerInvariant());
        if (normalized is "null" or "[]" or "{}") return null;
        // The original text is returned, not the normalized form.
        return context;
    }
}

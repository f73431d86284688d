/*
 * Models every entry of the connector list as a closed set of record subtypes: the three fixed
 * rows, device permissions, connectors and desktop call apps. Factory methods wrap a permission
 * type, connector or call app, and subtitle, category and matches pick their result by a type
 * switch, passing to the wrapped value where one exists. In category, connectors without a surface
 * and device types other than location, calendar, reminders, alarms and health land in custom.
 */
using Acheron;

namespace IxvoTia;

/// <summary>one row of the connector list, including the kinds that are not connectors at all (device features).</summary>
public abstract partial record ConnectorListRow
{
    public static ConnectorListRow device(PermissionType type) => new Device(type);

    public static ConnectorListRow connector(ConnectorRow row) => new Connector(row);

    /// <summary>a calls row for a desktop app, together with its carrier connector</summary>
    public static ConnectorListRow desktopCalls(DesktopCallApp app,
                                                ConnectorRow carrier) => new DesktopCalls(app, carrier);

    /// <summary>
    /// Because this is a record, two Device rows with the same permission type compare equal.
    /// </summary>
    public sealed record Device(PermissionType type) : ConnectorListRow;

    public sealed record Connector(ConnectorRow row) : ConnectorListRow;

    public sealed record DesktopCalls(DesktopCallApp app,
                                      ConnectorRow carrier) : ConnectorListRow;

    /// <summary>the subtitle shown for the row</summary>
    public string subtitle => this switch
    {
        Phone => "Mitra can make and answer phone calls for you.".localized,
        Browser => "Mitra can browse websites, sign in securely with your saved logins, and pay securely with your saved card.".localized,
        MitraLink => "Your Mitra and the Mitras of people you allow can message each other.".localized,
        Device d => d.type.subtitle,
        DesktopCalls => "Mitra can make and answer calls.".localized,
        Connector c => c.row.subtitle,
        _ => "",
    };

    /// <summary>the category a row is grouped under</summary>
    public ConnectorCategory category => this switch
    {
        Phone or Browser or MitraLink => ConnectorCategory.essentials,
        Device d when d.type is PermissionType.location => ConnectorCategory.essentials,
        Device d when d.type is PermissionType.calendar
                              or PermissionType.reminders
                              or PermissionType.alarms => ConnectorCategory.emailCalendar,
        Device d when d.type is PermissionType.health => ConnectorCategory.health,
        DesktopCalls => ConnectorCategory.messaging,
        Connector c => c.row.surface is { } s ? s.category : ConnectorCategory.custom,
        _ => ConnectorCategory.custom,
    };

    /// <summary>whether the row matches a search query</summary>
    public bool matches(string query)
    {
        // Ignores case under the current culture; an empty query matches any text, as Contains
        // returns true for an empty string.
        bool contains(string text) => text.Contains(query, StringComparison.CurrentCultureIgnoreCase);
        // Fixed rows match their localized title, so results follow the user's language; connector
        // rows apply their own matching to the raw query.
        return this switch
        {
            Phone => contains("Phone".localized),
            Browser => contains("Browser".localized),
            MitraLink => contains("Mitra Link".localized),
            Device d => contains(d.type.title),
            Connector c => c.row.matches(query),
            DesktopCalls c => contains(c.app.title) || contains("calls".localized),
            _ => false,
        };
    }
}

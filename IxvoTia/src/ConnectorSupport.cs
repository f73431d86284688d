/*
 * Maps each connector surface enum value to its provider, display text, subtitle and logo asset
 * through C# extension members. It also builds the connector settings list by grouping catalog
 * items per provider, turns backend reason codes into user-facing messages, and gives titles and
 * string parsing for the permission and status enums. ConnectorRow.rows is the entry point for the
 * list: it filters the surfaces, picks a primary account for each through primaryAccount and
 * sorted, and appends one row per custom MCP item. Row text comes from the surface when there is
 * one and from the catalog item otherwise, and permissionLabel also consults the shared
 * DesktopMessaging instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

public static class ConnectorSurfaceExtensions
{
    /// <summary>
    /// Instance extension members, used as properties on any ConnectorSurface value, such as
    /// surface.provider or surface.subtitle.
    /// </summary>
    extension(ConnectorSurface surface)
    {
        // The enum member name, so ConnectorSurface.from is its inverse and accepts only these
        // exact names.
        public string rawValue => surface.ToString();

        // Each listed surface maps to the provider of the same name. Any surface not listed, such
        // as stripeLink, falls to the default arm and maps to stripeLink.
        public ConnectorProvider provider => surface switch
        {
            ConnectorSurface.imessage => ConnectorProvider.imessage,
            ConnectorSurface.whatsapp => ConnectorProvider.whatsapp,
            ConnectorSurface.telegram => ConnectorProvider.telegram,
            ConnectorSurface.appleMail => ConnectorProvider.appleMail,
            ConnectorSurface.gmail => ConnectorProvider.gmail,
            ConnectorSurface.googleCalendar => ConnectorProvider.googleCalendar,
            ConnectorSurface.googleDrive => ConnectorProvider.googleDrive,
            ConnectorSurface.googleDocs => ConnectorProvider.googleDocs,
            ConnectorSurface.googleSheets => ConnectorProvider.googleSheets,
            ConnectorSurface.googleSlides => ConnectorProvider.googleSlides,
            ConnectorSurface.outlookMail => ConnectorProvider.outlookMail,
            ConnectorSurface.outlookCalendar => ConnectorProvider.outlookCalendar,
            ConnectorSurface.teams => ConnectorProvider.teams,
            ConnectorSurface.microsoftTodo => ConnectorProvider.microsoftTodo,
            ConnectorSurface.slack => ConnectorProvider.slack,
            ConnectorSurface.github => ConnectorProvider.github,
            ConnectorSurface.discord => ConnectorProvider.discord,
            ConnectorSurface.notion => ConnectorProvider.notion,
            ConnectorSurface.linear => ConnectorProvider.linear,
            ConnectorSurface.withings => ConnectorProvider.withings,
            ConnectorSurface.calendly => ConnectorProvider.calendly,
            ConnectorSurface.dropbox => ConnectorProvider.dropbox,
            ConnectorSurface.monday => ConnectorProvider.monday,
            ConnectorSurface.lovable => ConnectorProvider.lovable,
            ConnectorSurface.jira => ConnectorProvider.jira,
            ConnectorSurface.confluence => ConnectorProvider.confluence,
            ConnectorSurface.shopify => ConnectorProvider.shopify,
            ConnectorSurface.canva => ConnectorProvider.canva,
            ConnectorSurface.zoom => ConnectorProvider.zoom,
            ConnectorSurface.figma => ConnectorProvider.figma,
            ConnectorSurface.quickbooks => ConnectorProvider.quickbooks,
            ConnectorSurface.hubspot => ConnectorProvider.hubspot,
            ConnectorSurface.boldtrail => ConnectorProvider.boldtrail,
            ConnectorSurface.googleHome => ConnectorProvider.googleHome,
            ConnectorSurface.granola => ConnectorProvider.granola,
            ConnectorSurface.plaid => ConnectorProvider.plaid,
            ConnectorSurface.monarch => ConnectorProvider.monarch,
            _ => ConnectorProvider.stripeLink,
        };

        // Only the Google and Microsoft surfaces have a product name; every other surface gives
        // null.
        public string? product => surface switch
        {
            ConnectorSurface.gmail => "Gmail",
            ConnectorSurface.googleCalendar => "Calendar",
            ConnectorSurface.googleDrive => "Drive",
            ConnectorSurface.googleDocs => "Docs",
            ConnectorSurface.googleSheets => "Sheets",
            ConnectorSurface.googleSlides => "Slides",
            ConnectorSurface.outlookMail => "Outlook Mail",
            ConnectorSurface.outlookCalendar => "Outlook Calendar",
            ConnectorSurface.teams => "Teams",
            ConnectorSurface.microsoftTodo => "Microsoft To Do",
            _ => null,
        };

        // Holds one element when product is non-null and is empty otherwise, because
        // OfType<string> drops the null.
        internal List<string> productList =>
            new[] { surface.product }.OfType<string>().ToList();

        // The same ten product surfaces get their own names. Gmail, Teams and Microsoft To Do are
        // returned without .localized, and every other surface uses the provider's name.
        public string displayName => surface switch
        {
            ConnectorSurface.gmail => "Gmail",
            ConnectorSurface.googleCalendar => "Google Calendar".localized,
            ConnectorSurface.googleDrive => "Google Drive".localized,
            ConnectorSurface.googleDocs => "Google Docs".localized,
            ConnectorSurface.googleSheets => "Google Sheets".localized,
            ConnectorSurface.googleSlides => "Google Slides".localized,
            ConnectorSurface.outlookMail => "Outlook Mail".localized,
            ConnectorSurface.outlookCalendar => "Outlook Calendar".localized,
            ConnectorSurface.teams => "Teams",
            ConnectorSurface.microsoftTodo => "Microsoft To Do",
            _ => surface.provider.displayName,
        };

        // Differs from displayName only for WhatsApp. ConnectorRow.displayName reads this
        // property, so the settings list shows "WhatsApp Messages".
        public string settingsName => surface switch
        {
            ConnectorSurface.whatsapp => "WhatsApp Messages".localized,
            _ => surface.displayName,
        };

        // Surfaces without a tailored line, such as stripeLink, get the generic "Choose what
        // Daltalia can access." text, with the name filled into the %1$@ placeholder.
        public string subtitle => surface switch
        {
            ConnectorSurface.appleMail or ConnectorSurface.gmail or ConnectorSurface.outlookMail =>
                "Daltalia can catch you up on your inbox and send email for you.".localized,
            ConnectorSurface.googleCalendar or ConnectorSurface.outlookCalendar =>
                "Daltalia can check your schedule and book or move events.".localized,
            ConnectorSurface.googleDrive or ConnectorSurface.dropbox =>
                "Daltalia can find your files and save new ones.".localized,
            ConnectorSurface.googleDocs or ConnectorSurface.confluence =>
                "Daltalia can find your documents and write or update them.".localized,
            ConnectorSurface.googleSheets =>
                "Daltalia can pull numbers from your spreadsheets and update them.".localized,
            ConnectorSurface.googleSlides =>
                "Daltalia can look through your slides and build new presentations.".localized,
            ConnectorSurface.imessage or ConnectorSurface.whatsapp or ConnectorSurface.telegram or ConnectorSurface.teams =>
                "Daltalia can catch you up on messages and reply for you.".localized,
            ConnectorSurface.slack =>
                "Daltalia can catch you up on messages and reply for you.".localized,
            ConnectorSurface.github =>
                "Daltalia can look through your code and keep issues and pull requests moving.".localized,
            ConnectorSurface.discord =>
                "Daltalia can catch you up on messages and reply for you.".localized,
            ConnectorSurface.notion =>
                "Daltalia can find your notes and keep your pages and databases up to date.".localized,
            ConnectorSurface.linear or ConnectorSurface.jira =>
                "Daltalia can track your issues and keep projects moving.".localized,
            ConnectorSurface.withings =>
                "Daltalia can check your sleep, activity, and weight trends.".localized,
            ConnectorSurface.calendly =>
                "Daltalia can share your booking links and manage scheduled events.".localized,
            ConnectorSurface.granola =>
                "Daltalia can recall what was said in your meetings.".localized,
            ConnectorSurface.plaid =>
                "Daltalia can check your balances and recent transactions.".localized,
            ConnectorSurface.monday =>
                "Daltalia can keep your boards and tasks up to date.".localized,
            ConnectorSurface.microsoftTodo =>
                "Daltalia can keep your To Do and Planner tasks up to date.".localized,
            ConnectorSurface.lovable =>
                "Daltalia can build, update, and publish your apps.".localized,
            ConnectorSurface.shopify =>
                "Daltalia can help run your store, from products to orders and customers.".localized,
            ConnectorSurface.canva =>
                "Daltalia can make designs with your images and export them.".localized,
            ConnectorSurface.zoom =>
                "Daltalia can schedule your meetings and recap what was said.".localized,
            ConnectorSurface.figma =>
                "Daltalia can look over your designs and reply to comments.".localized,
            ConnectorSurface.quickbooks =>
                "Daltalia can create and send invoices and keep your bills in order.".localized,
            ConnectorSurface.hubspot =>
                "Daltalia can keep your contacts, deals, and campaigns up to date.".localized,
            ConnectorSurface.boldtrail =>
                "Daltalia can plan your day and follow up with your contacts.".localized,
            ConnectorSurface.monarch =>
                "Daltalia can answer questions about your budgets, spending, and net worth.".localized,
            ConnectorSurface.googleHome =>
                "Daltalia can check on your home and control your devices.".localized,
            _ =>
                StringAcheron.format("Choose what %1$@ can access.".localized, new object[] { "Daltalia" }),
        };

        // Product surfaces get their own asset names, with outlookMail using "ConnectorOutlook".
        // The rest use the provider's asset, which may be null or empty;
        // ConnectorRow.logoAssetName turns empty into null.
        public string? logoAssetName => surface switch
        {
            ConnectorSurface.gmail => "ConnectorGmail",
            ConnectorSurface.googleCalendar => "ConnectorGoogleCalendar",
            ConnectorSurface.googleDrive => "ConnectorGoogleDrive",
            ConnectorSurface.googleDocs => "ConnectorGoogleDocs",
            ConnectorSurface.googleSheets => "ConnectorGoogleSheets",
            ConnectorSurface.googleSlides => "ConnectorGoogleSlides",
            ConnectorSurface.outlookMail => "ConnectorOutlook",
            ConnectorSurface.outlookCalendar => "ConnectorOutlookCalendar",
            ConnectorSurface.teams => "ConnectorTeams",
            ConnectorSurface.microsoftTodo => "ConnectorMicrosoftToDo",
            _ => surface.provider.logoAssetName,
        };
    }

    /// <summary>
    /// Static extension members on the type itself, called as ConnectorSurface.allCases and
    /// ConnectorSurface.from(raw).
    /// </summary>
    extension(ConnectorSurface)
    {
        // Enum.GetValues returns the values sorted by their underlying value.
        public static ConnectorSurface[] allCases => Enum.GetValues<ConnectorSurface>();

        // TryParse alone also accepts forms such as a name with surrounding spaces. The round-trip
        // check rejects any string whose parsed value does not print back as exactly the same
        // text, and returns null instead.
        public static ConnectorSurface? from(string raw) =>
            Enum.TryParse<ConnectorSurface>(raw, out var parsed) && parsed.ToString() == raw
                ? parsed : null;
    }
}

/// <summary>
/// One entry in the connector list. A row with a surface stands for a built-in connector, and a row
/// with a null surface stands for a custom MCP item.
/// </summary>
public sealed class ConnectorRow
{
    public readonly ConnectorSurface? surface;
    /// <summary>
    /// The account the row reports on: the primary connected account, a placeholder without a
    /// connection, or the custom MCP item itself.
    /// </summary>
    public readonly ConnectorCatalogItem item;
    /// <summary>
    /// Every account of the row's provider that has a connection, in sorted order; it is not
    /// readonly, so callers may replace it.
    /// </summary>
    public List<ConnectorCatalogItem> accounts;

    public ConnectorRow(ConnectorSurface? surface, ConnectorCatalogItem item, List<ConnectorCatalogItem>? accounts = null)
    {
        this.surface = surface;
        this.item = item;
        // A null argument becomes an empty list, so accountCount and matches can use accounts
        // without a null check.
        this.accounts = accounts ?? new List<ConnectorCatalogItem>();
    }

    public int accountCount => accounts.Count;
    public bool isCustomMcp => item.isCustomMcp;

    /// <summary>
    /// Built-in rows use settingsName, and custom MCP rows fall back to the catalog item's name.
    /// </summary>
    public string displayName => surface?.settingsName ?? item.displayName;

    /// <summary>
    /// Custom MCP rows have no surface subtitle, so they show the item's MCP subtitle.
    /// </summary>
    public string subtitle => surface?.subtitle ?? item.mcpSubtitle;

    public string? logoAssetName
    {
        get
        {
            var name = surface?.logoAssetName;
            // An empty asset name becomes null, so callers need only a null check to pick a
            // fallback image.
            return name is { Length: > 0 } ? name : null;
        }
    }

    public bool isConnected => item.isConnected;

    public bool needsAttention => item.needsAttention;

    /// Whether the row triggers the bottom sheet detail with the full
    /// capability list, vs. staying a plain button.
    public bool opensDetail => isConnected || needsAttention || isCustomMcp;

    /// <summary>
    /// The checks run from most specific to least, and the first one that applies wins. Example: a
    /// connected Google Sheets row with no desktop label, no desktop issue and not offline, whose
    /// catalog allows reading and writing and whose toolWrites is ask, shows "Read &amp; write",
    /// because only never blocks either side.
    /// </summary>
    public string permissionLabel
    {
        get
        {
            var connection = item.connection;
            // Placeholder rows from rows() have no connection, so they always show an empty label.
            if (connection == null) return "";
            // Placed before the isConnected check, so a row that needs attention but is not
            // connected shows its status title, such as "Reconnect", instead of nothing.
            if (needsAttention && !isConnected) return connection.status.title;
            if (!isConnected) return "";

            // A desktop status for this connection id takes priority over every label below it.
            var desktop = DesktopMessaging.shared.desktopStatusLabel(connection.id);
            if (desktop != null) return desktop;

            if (item.liveDesktopIssue is { } issue) return issue.listLabel;

            if (item.isMacOffline) return "Mac offline".localized;

            // A custom MCP server has no capability preview, so its
            // tools' write access is the whole state worth showing.
            if (isCustomMcp) return connection.toolWrites.title;
            // Reading needs both the catalog capability and a toolReads setting other than never.
            var canRead = item.capabilities.canRead && connection.toolReads != ConnectorPermission.never;
            // Writing needs all four conditions: catalog support, a connection that is not
            // read-only, write access granted by the provider, and a toolWrites setting other than
            // never. If the provider has not granted write access, a readable row drops to "Read
            // only".
            var canWrite = item.capabilities.canWrite
                && !connection.readOnly
                && connection.providerWriteAccess == ConnectorProviderWriteAccess.granted
                && connection.toolWrites != ConnectorPermission.never;
            if (canRead && canWrite) return "Read & write".localized;
            if (canRead) return "Read only".localized;
            if (canWrite) return "Write only".localized;
            // Reached when neither side is allowed, for example when both toolReads and toolWrites
            // are never.
            return "Never".localized;
        }
    }

    /// <summary>
    /// Trims the query first, so a blank or whitespace-only query matches every row. The remaining
    /// fields are checked in order, and the first hit returns true.
    /// </summary>
    public bool matches(string query)
    {
        var needle = query.Trim();
        if (needle.Length == 0) return true;

        // Uses a case-insensitive comparison in the current culture. A null field yields null, and
        // comparing that with true gives false, so missing fields never match.
        bool Matches(string? text) => text?.Contains(needle, StringComparison.CurrentCultureIgnoreCase) == true;

        if (Matches(displayName) || Matches(subtitle)) return true;
        if (Matches(item.connection?.accountLabel)) return true;
        // Lets a search for an account label find the row even when that account is not the
        // primary one.
        if (accounts.Any(account => Matches(account.connection?.accountLabel))) return true;
        // Also matches the provider's own name, which can differ from the row's displayName, for
        // example for product surfaces.
        if (Matches(item.provider.displayName)) return true;
        if (Matches(item.serverHost)) return true;
        return false;
    }

    /// <summary>
    /// Returns built-in rows in the order of the given surfaces, followed by one row per custom MCP
    /// item.
    /// </summary>
    public static List<ConnectorRow> rows(List<ConnectorCatalogItem> items, List<ConnectorSurface> surfaces)
    {
        // Discord never gets a row. StripeLink, and any surface whose provider needs the backend
        // catalog, appear only when some item has that provider. Every other surface always
        // appears, even with no items.
        var connectorRows = surfaces
            .Where(surface => surface != ConnectorSurface.discord
                && ((surface != ConnectorSurface.stripeLink
                        && !surface.provider.requiresBackendCatalog)
                    || items.Any(item => item.provider == surface.provider)))
            .Select<ConnectorSurface, ConnectorRow>(surface =>
            {
                // Only items that have a connection count as accounts of the row.
                var providerItems = items
                    .Where(item => item.provider == surface.provider && item.connection != null)
                    .ToList();
                var item = primaryAccount(providerItems);
                // No connected account exists for this provider, so the row is built from a
                // placeholder.
                if (item == null)
                {
                    // Uses the first catalog item for the provider even if it has no connection,
                    // or a new item when there is none. Calling replacing(connection: null) clears
                    // the connection, so the row reads as unconnected and its permissionLabel is
                    // empty.
                    var placeholder = items.FirstOrDefault(item => item.provider == surface.provider)
                                ?? new ConnectorCatalogItem(surface.provider);
                    return new ConnectorRow(surface, placeholder.replacing(connection: null), null);
                }
                // The account list uses the same order that primaryAccount used to pick the row's
                // item.
                return new ConnectorRow(surface, item, sorted(providerItems));
            })
            .ToList();
        // Each custom MCP item becomes its own row, with the item as its only account. The query
        // is lazy and runs during AddRange.
        var customRows = items
            .Where(item => item.isCustomMcp)
            .Select<ConnectorCatalogItem, ConnectorRow>(item =>
                new ConnectorRow(null, item, new List<ConnectorCatalogItem> { item })
            );
        var all = new List<ConnectorRow>();
        all.AddRange(connectorRows);
        all.AddRange(customRows);
        return all;
    }

    /// <summary>
    /// Returns the earliest connected account, or the earliest account of any state when none is
    /// connected. Returns null for an empty list.
    /// </summary>
    public static ConnectorCatalogItem? primaryAccount(List<ConnectorCatalogItem> accounts)
    {
        var ordered = sorted(accounts);
        return ordered.FirstOrDefault(account => account.isConnected) ?? ordered.FirstOrDefault();
    }

    /// <summary>
    /// Sorts by creation time, oldest first. Items without a connection take distantFuture and sort
    /// last. Ties sort by connection id in ordinal order, with a missing id treated as "" and so
    /// placed first among the ties. OrderBy is stable, so items equal on both keys keep their input
    /// order.
    /// </summary>
    public static List<ConnectorCatalogItem> sorted(List<ConnectorCatalogItem> accounts) =>
        accounts
            .OrderBy(account => account.connection?.createdAt ?? Date.distantFuture)
            .ThenBy(account => account.connection?.id ?? "", StringComparer.Ordinal)
            .ToList();
}

public static class ConnectorErrorCopy
{
    /// <summary>
    /// Known reason codes map to fixed copy. Any other code-like value, meaning non-empty and made
    /// only of lowercase letters, digits and underscores, gets the generic retry message. Anything
    /// else is returned as given. Example: "rate_limit_hit" shows "Something went wrong. Please try
    /// again.", while "Server is down" and an empty string come back unchanged.
    /// </summary>
    public static string message(string reason) => reason switch
    {
        "invalid_mcp_name" => "Enter a name for this connector.".localized,
        "invalid_mcp_url" => "Enter a public HTTPS URL.".localized,
        "invalid_mcp_api_key" => "Check the access token and try again.".localized,
        "too_many_mcps" => "You’ve reached the limit for custom connectors.".localized,
        "subscription_required" => "An active Daltalia plan is needed to use this connector.".localized,
        "connector_request_failed" or "connector_schema_unavailable" or "provider_unavailable" => "Daltalia couldn’t reach the connector’s server. Try again later.".localized,
        "provider_response_invalid" => "The connector response was invalid.".localized,
        "invalid_phone" or "invalid_params" => "Enter your WhatsApp number with its country code, like +1 415 555 0101.".localized,
        "whatsapp_subscription_required" => "An active Daltalia plan is needed to connect WhatsApp.".localized,
        "whatsapp_starting" => "Daltalia is getting WhatsApp ready. Try again in a minute.".localized,
        "whatsapp_link_code_unavailable" => "WhatsApp didn’t send a code. Check the number and try again.".localized,
        "whatsapp_temporarily_banned" => "WhatsApp has temporarily restricted this account. Check WhatsApp on your phone.".localized,
        "telegram_not_on_telegram" => "This number has no Telegram account. Sign up in the Telegram app first, then connect it here.".localized,
        "telegram_code_invalid" => "That code isn’t right. Check it and try again.".localized,
        "telegram_code_expired" => "That code expired. Get a new one.".localized,
        "telegram_resend_unavailable" => "Telegram can’t send this code another way. Check the “Telegram” chat in your Telegram app.".localized,
        "telegram_password_invalid" => "That password isn’t right. It’s the two-step verification password you set in Telegram.".localized,
        "telegram_email_setup_required" => "Telegram wants a login email set up first. Open Telegram on your phone, follow its prompt, then try again.".localized,
        "telegram_rate_limited" => "Telegram asked Daltalia to wait before trying again. Try again in a few minutes.".localized,
        "telegram_subscription_required" => "An active Daltalia plan is needed to connect Telegram.".localized,
        "telegram_starting" => "Daltalia is getting Telegram ready. Try again in a minute.".localized,
        "telegram_unsupported" => "Telegram isn’t available yet.".localized,
        "telegram_unavailable" or "telegram_owner_mismatch" => "Daltalia couldn’t reach Telegram. Try again in a minute.".localized,
        "connector_not_found" => "This connector is no longer available.".localized,
        "connector_account_limit_reached" => "This connector has reached its account limit.".localized,
        "connector_state_conflict" or "invalid_expected_generation" => "This connector changed elsewhere. Try again.".localized,
        "reauthorization_required" => "This connector needs to be reconnected.".localized,
        "connector_is_read_only" or "provider_write_access_unavailable" => "Write access isn’t available for this connector.".localized,
        "mcp_client_id_required" => "Enter the client ID from the server’s developer.".localized,
        "mcp_registration_failed" => "The sign-in provider didn’t accept Daltalia. Try again, or enter a client ID.".localized,
        _ => reason.Length > 0 && reason.All(c => char.IsLower(c) || char.IsDigit(c) || c == '_')
            ? "Something went wrong. Please try again.".localized : reason,
    };
}

public static class ConnectorPermissionExtensions
{
    extension(ConnectorPermission permission)
    {
        // The enum member name, which ConnectorPermission.from compares against.
        public string rawValue => permission.ToString();

        // Every value other than never and ask reads "Always".
        public string title => permission switch
        {
            ConnectorPermission.never => "Never".localized,
            ConnectorPermission.ask => "Ask each time".localized,
            _ => "Always".localized,
        };
    }

    extension(ConnectorPermission)
    {
        public static ConnectorPermission[] allCases => Enum.GetValues<ConnectorPermission>();

        // Searches allCases for an exact, case-sensitive name match. Casting to nullable makes
        // FirstOrDefault return null when nothing matches, instead of the enum's default value.
        public static ConnectorPermission? from(string raw) =>
            ConnectorPermission.allCases.Cast<ConnectorPermission?>()
                .FirstOrDefault(permission => permission!.Value.rawValue == raw);
    }
}

public static class ConnectorStatusExtensions
{
    extension(ConnectorStatus status)
    {
        // Only reauthorizationRequired uses a snake_case string, the same one ConnectorErrorCopy
        // handles; every other status uses its member name.
        public string rawValue => status == ConnectorStatus.reauthorizationRequired
            ? "reauthorization_required"
            : status.ToString();

        // Suspended and disconnected share the "Not connected" title, and any value not listed
        // reads "Reconnect".
        public string title => status switch
        {
            ConnectorStatus.pending => "Connecting…".localized,
            ConnectorStatus.connected => "Connected".localized,
            ConnectorStatus.suspended => "Not connected".localized,
            ConnectorStatus.reauthorizationRequired => "Reconnect".localized,
            ConnectorStatus.disconnecting => "Disconnecting…".localized,
            ConnectorStatus.disconnected => "Not connected".localized,
            _ => "Reconnect".localized,
        };
    }

    extension(ConnectorStatus)
    {
        // Mirrors rawValue, so "reauthorization_required" parses to reauthorizationRequired while
        // "reauthorizationRequired" returns null.
        public static ConnectorStatus? from(string raw) =>
            Enum.GetValues<ConnectorStatus>().Cast<ConnectorStatus?>()
                .FirstOrDefault(status => status!.Value.rawValue == raw);
    }
}

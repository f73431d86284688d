/*
 * Turns a raw MessageCard into display-ready content, or into null when the card can't be shown.
 * from() trims every input, picks kind-specific title, subtitle, icon, fields and up to three
 * actions, and rejects cards that lack an id, a title, needed fields or usable actions. The
 * kind-specific helpers for connectors, permissions, setup, call approvals, vault and browser
 * cards read action ids and labelled fields. Most of them share connectorProviderFor,
 * approvalOperation and approvalArguments. Button labels are checked against response texts after
 * Unicode normalization, and the kept actions are sorted negative, neutral, then positive. The
 * resulting object cannot be changed, and its computed properties re-derive provider, icon and
 * permission data from the stored kind, icon and action ids.
 */
using Acheron;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;

namespace IxvoTia;
/// <summary>
/// Instances come only from from(), since the constructor is private and every stored property has
/// a private init.
/// </summary>
public sealed class MessageCardContent
{
    /// <summary>
    /// text is the value shown and accessibilityLabel is read aloud. Every Field built here uses
    /// the form "Label, value", except approval Preview fields, which have a null label and use the
    /// text itself.
    /// </summary>
    public sealed record Field(string text, string accessibilityLabel, string label = null);

    /// <summary>
    /// After from(), intent is always "positive", "neutral" or "negative" and style is "primary" or
    /// "secondary"; ordered and the views' styling depend on those exact values.
    /// </summary>
    public sealed record Action(string id, string label, string responseText, string style, string intent);
    /// <summary>
    /// setupPresentation and from() write these values into icon, and the uses…Icon properties
    /// compare against them, so both sides change together.
    /// </summary>
    public const string phoneAppIcon = "PhoneApp";
    public const string browserAppIcon = "BrowserApp";

    // Browser-use failure: the agent paused and needs the person's help on the
    // computer before it can go on.
    public bool browserNeedsUser => kind == "browser" && browserStatus.Split(" · ")[0] is not ("" or "Working" or "Continuing" or "Completed");

    /// <summary>
    /// A card's Confirmation field is used as a button verb only when it equals one of these.
    /// from() also drops remote-tool connector cards whose Confirmation is anything else.
    /// </summary>
    private static readonly string[] confirmationButtons = ["Send", "Save changes", "Delete", "Allow"];

    /// <summary>
    /// Every string property starts as empty, and from() assigns each one a trimmed value, so
    /// readers never meet null.
    /// </summary>
    public string id { get; private init; } = "";
    public string kind { get; private init; } = "";
    public string title { get; private init; } = "";
    public string subtitle { get; private init; } = "";
    public string detail { get; private init; } = "";
    public string icon { get; private init; } = "";
    public string browserStatus { get; private init; } = "";
    /// <summary>
    /// At most one of the three preview references is set: from() tries the image only when there
    /// is no map, and the link preview only when neither exists.
    /// </summary>
    public MessageCardMapThumbnailReference? mapThumbnailReference { get; private init; }
    public MessageCardImageReference? imageReference { get; private init; }
    public MessageCardLinkPreviewReference? linkPreviewReference { get; private init; }
    public bool hasPreview => mapThumbnailReference != null || imageReference != null || linkPreviewReference != null;
    /// <summary>
    /// Connector cards get approvalPreview and call approvals get callApprovalFields. The other
    /// app-handled kinds get an empty list, and the rest get up to four displayable fields.
    /// </summary>
    public List<Field> fields { get; private init; } = new();
    /// <summary>
    /// Already filtered, relabelled and ordered by intent, with at most three entries.
    /// </summary>
    public List<Action> actions { get; private init; } = new();
    /// <summary>
    /// from() sets this for any kind when connectorSurfaceFor finds one, but the logo getters only
    /// use it once connectorProvider is non-null, which needs the connector kind.
    /// </summary>
    public ConnectorSurface? connectorSurface { get; private init; }

    /// <summary>
    /// Recomputed on every read from the stored action ids, which from() has already trimmed. A
    /// card whose kind is not connector never has a provider.
    /// </summary>
    private ConnectorProvider? connectorProvider =>
        kind != "connector" ? null : connectorProviderFor(actions.Select(action => action.id).ToList());

    /// <summary>
    /// Null without an inferred provider. Otherwise it returns a named asset, preferring the
    /// surface's logo over the provider's so a more specific brand replaces the general one.
    /// </summary>
    public Image? connectorLogo {
        get {
            if (connectorProvider is not ConnectorProvider provider)
            {
                return null;
            }
            if (provider == ConnectorProvider.mcp)
            {
                // A third-party server has no brand of its own; show the connectors
                // icon for connectors that are remote MCP servers.
                return Image.named("sConnectors")?.withRenderingMode(true);
            }
            return Image.named((connectorSurface?.logoAssetName) ?? provider.logoAssetName);
        }
    }

    /// <summary>
    /// Counts only for setup and call-approval cards that stored the plain phone icon. A WhatsApp
    /// call approval stores a DesktopCalls- icon instead, so it returns false here.
    /// </summary>
    public bool usesPhoneAppIcon => (kind == "call_approval" || kind == "setup") && icon == phoneAppIcon;
    /// <summary>
    /// Browser approvals count whatever their icon, and from() stores browserAppIcon for them
    /// anyway; setup cards need the icon to match.
    /// </summary>
    public bool usesBrowserAppIcon => kind == "browser_approval" || (kind == "setup" && icon == browserAppIcon);
    public bool usesVaultIcon => kind == "vault";

    // The icon for a credential the person hasn't saved yet, drawn in the same
    // tile as a logo.
    public static Image vaultIcon(double size) =>
        ImageRenderer.render(new Windows.Foundation.Size(size, size), context => {
            // The tile covers the whole square, and the third argument is scaled to 22% of the
            // side, so the tile keeps its proportions at any size.
            context.fill(new Windows.Foundation.Rect(0, 0, size, size), ColorAcheron.rgb(0x2E2621), size * 0.22);
            // The lock takes 62% of the side and is centred by offsetting it by half the leftover
            // space. For size 40 the lock is 24.8 wide, 7.6 from each edge.
            double icon = size * 0.62;

            // If the Lock asset is missing, the tile is still drawn, only empty.
            if (Image.named("Lock") is { } asset)
            {
                context.draw(asset, new Windows.Foundation.Rect((size - icon) / 2, (size - icon) / 2, icon, icon));
            }
        });

    public bool usesDaltaliaLinkIcon
    {
        get
        {
            return kind == "daltalia_approval" || kind == "daltalia_message_approval";
        }
    }

    /// <summary>
    /// Builds the name that desktopCallApp later parses back, so the prefix here and the one
    /// stripped there must stay the same.
    /// </summary>
    public static string desktopCallIcon(DesktopCallApp app)
    {
        return "DesktopCalls-" + app.rawValue;
    }

    public DesktopCallApp? desktopCallApp
    {
        get
        {
            // Only setup and call-approval cards can name a desktop call app, and only through the
            // DesktopCalls- prefix; every other card gets null.
            if (((kind != "setup") && (kind != "call_approval")) || (!this.icon.StartsWith("DesktopCalls-", StringComparison.Ordinal)))
            {
                return null;
            }
            else
            {
                // Passes the rest of the icon after the prefix, such as the rawValue that
                // desktopCallIcon appended, to the app lookup.
                return DesktopCallAppDaltalia.from(this.icon.Substring("DesktopCalls-".Length));
            }
        }
    }

    /// <summary>
    /// Uses the surface's own provider when a surface was found, and otherwise the provider
    /// inferred from the action ids. Without an inferred provider there is no colour, even if a
    /// surface is set.
    /// </summary>
    public Windows.UI.Color? connectorLogoTileColor => connectorProvider is ConnectorProvider provider ? (connectorSurface is ConnectorSurface surface ? surface.provider : provider).logoTileColor : null;

    public bool connectorLogoIncludesBackground => connectorProvider?.logoIncludesBackground ?? false;

    /// <summary>
    /// Only permission cards have a type: the first PermissionType whose request or open-settings
    /// action appears among the stored ids.
    /// </summary>
    public PermissionType? permissionType => kind == "permission"
        ? permissionTypeFor(actions.Select(action => action.id).ToList())
        : null;

    /// <summary>
    /// Reads ids straight from the raw card, untrimmed. Missing actions count as an empty list, and
    /// null ids are dropped.
    /// </summary>
    private static List<string> actionIds(MessageCard card) =>
        (card.actions ?? new()).Select(action => action.id).OfType<string>().ToList();

    /// <summary>
    /// Tries enum values in declaration order, so when a card carries ids for two types, the type
    /// declared first wins. The cast to nullable makes FirstOrDefault yield null, rather than the
    /// first enum value, when nothing matches.
    /// </summary>
    private static PermissionType? permissionTypeFor(List<string> actionIds) =>
        Enum.GetValues<PermissionType>().Cast<PermissionType?>().FirstOrDefault(type =>
            actionIds.Any(actionId =>
                actionId == "permission_request_" + type!.Value.rawValue ||
                actionId == "permission_open_settings_" + type!.Value.rawValue));

    // A permission approval is written per permission, so the title just names it,
    // and the subtitle says what the grant is for.
    private static (string Title, string Subtitle)? permissionPresentation(MessageCard card, string assistantName)
    {
        var actionIds = MessageCardContent.actionIds(card);
        if (permissionTypeFor(actionIds) is not PermissionType type)
        {
            return null;
        }

        // An open-settings action overrides the per-type wording, so a card carrying both a
        // request and an open-settings id for the type reads as a settings prompt.
        if (actionIds.Contains("permission_open_settings_" + type.rawValue))
        {
            return (type.title, StringAcheron.format("Choose what %1$@ can access.".localized, assistantName));
        }
        // Any type not named in the arms below gets the default wording.
        return type switch
        {
            PermissionType.location => (type.title, StringAcheron.format("Allow %1$@ to use your location.".localized, assistantName)),
            PermissionType.calendar => (type.title, StringAcheron.format("Allow %1$@ to access your calendar.".localized, assistantName)),
            PermissionType.reminders => (type.title, StringAcheron.format("Allow %1$@ to access your reminders.".localized, assistantName)),
            PermissionType.alarms => (type.title, StringAcheron.format("Allow %1$@ to set alarms and timers.".localized, assistantName)),
            _ => (type.title, StringAcheron.format("Allow %1$@ to read your health data.".localized, assistantName))
        };
    }

    /// <summary>
    /// MCP ids are recognised by prefix first, so they win over any first-party match on the same
    /// card.
    /// </summary>
    private static ConnectorProvider? connectorProviderFor(List<string> actionIds)
    {
        if (actionIds.Any(id => id.StartsWith("connector_action_approve_mcp_", StringComparison.Ordinal) || id.StartsWith("connector_action_reject_mcp_", StringComparison.Ordinal))) {
            return ConnectorProvider.mcp;
        }
        if (actionIds.Any(id => id.StartsWith("connector_manage_mcp_", StringComparison.Ordinal) || id.StartsWith("connector_remove_mcp_", StringComparison.Ordinal)))
        {
            return ConnectorProvider.mcp;
        }
        // Otherwise checks the first-party providers, then stripeLink, in that order, and returns
        // the first one named by any action id; the nullable cast gives null when none match.
        return ConnectorProviderExtensions.firstParty.Append(ConnectorProvider.stripeLink)
            .Cast<ConnectorProvider?>()
            .FirstOrDefault(provider => actionIds.Any(value =>
            {
                // Anything after a '|' is ignored when matching. For a provider whose rawValue is
                // "abc", all of these match: "connector_manage_abc|x",
                // "connector_action_approve_abc_send", and exactly "connector_action_reject_abc".
                string actionId = value.Split('|')[0];
                // Connect, reconnect, manage and remove ids must match exactly, while an approve
                // id only needs the provider name followed by an underscore as its prefix.
                return new[] { "connect", "reconnect", "manage", "remove" }
                        .Any(intent => actionId == "connector_" + intent + "_" + provider!.Value.rawValue)
                    || actionId.StartsWith("connector_action_approve_" + provider!.Value.rawValue + "_", StringComparison.Ordinal)
                    || actionId == "connector_action_reject_" + provider!.Value.rawValue;
            }));
    }

    // Surface-specific brands are presentation only.
    private static ConnectorSurface? connectorSurfaceFor(MessageCard card)
    {
        // A Service field that names a known surface wins over anything inferred from the provider
        // and operation.
        string serviceRaw = clean(card.fields?.FirstOrDefault(field => field.label == "Service")?.value);
        if (ConnectorSurfaceExtensions.from(serviceRaw) is ConnectorSurface selected)
        {
            return selected;
        }

        string operation = approvalOperation(card);
        var provider = connectorProviderFor(actionIds(card));
        var arguments = approvalArguments(card);
        // For this provider the operation decides first. An unknown operation falls back to the
        // resource argument from Details, and a missing or unknown resource means the mail
        // surface.
        if (provider == ConnectorProvider.googleWorkspace)
        {
            return operation switch
            {
                "send_gmail" => ConnectorSurface.gmail,
                "create_calendar_event" or "update_calendar_event" => ConnectorSurface.googleCalendar,
                "create_drive_file" => ConnectorSurface.googleDrive,
                "append_doc_text" => ConnectorSurface.googleDocs,
                "append_sheet_values" => ConnectorSurface.googleSheets,
                "create_slides_presentation" => ConnectorSurface.googleSlides,
                _ => arguments.@string("resource") switch
                {
                    "calendar" => ConnectorSurface.googleCalendar,
                    "drive" => ConnectorSurface.googleDrive,
                    "docs" => ConnectorSurface.googleDocs,
                    "sheets" => ConnectorSurface.googleSheets,
                    "slides" => ConnectorSurface.googleSlides,
                    _ => ConnectorSurface.gmail
                }
            };
        }
        // Checks run in order: Teams, then To Do (planner operations land here too), then
        // calendar, with mail as the fallback. Operations are matched here by substring, not by
        // equality.
        if (provider == ConnectorProvider.microsoft365)
        {
            if (operation == "post_teams_message" || arguments.@string("resource")?.StartsWith("teams", StringComparison.Ordinal) == true)
            {
                return ConnectorSurface.teams;
            }
            if (operation.Contains("todo") || operation.Contains("planner") || arguments.@string("resource")?.StartsWith("todo", StringComparison.Ordinal) == true)
            {
                return ConnectorSurface.microsoftTodo;
            }
            if (operation.Contains("calendar") || arguments.@string("resource") == "calendar")
            {
                return ConnectorSurface.outlookCalendar;
            }
            return ConnectorSurface.outlookMail;
        }
        // Other providers have no sub-brands.
        return null;
    }

    private static string approvalOperation(MessageCard card)
    {
        // Lowercases the Action field and turns spaces into underscores, so "Send Gmail" becomes
        // "send_gmail". A missing field gives an empty operation, which matches none of the named
        // cases.
        string operation = clean(card.fields?.FirstOrDefault(field => field.label == "Action")?.value);
        return operation.ToLowerInvariant().Replace(" ", "_");
    }

    private static Dictionary<string, object?> approvalArguments(MessageCard card)
    {
        string details = clean(card.fields?.FirstOrDefault(field => field.label == "Details")?.value);
        // Empty or missing Details gives an empty map instead of parsing empty text, so lookups on
        // it simply find nothing.
        return details.Length == 0 ? new() : details.toAttributes();
    }

    private static (string Title, string Subtitle)? connectorPresentation(MessageCard card, string assistantName)
    {
        var actionIds = MessageCardContent.actionIds(card);
        if (connectorProviderFor(actionIds) is not ConnectorProvider provider)
        {
            return null;
        }
        // A Provider or Server field supplies a name, but only MCP servers use it. Other providers
        // use the surface name or their own display name.
        string providerName = clean(card.fields?.FirstOrDefault(field => field.label is "Provider" or "Server")?.value);
        string account = provider == ConnectorProvider.mcp && providerName.Length > 0
            ? providerName
            : (connectorSurfaceFor(card)?.displayName ?? provider.displayName);

        // Intents are tested in a fixed precedence: approve, remove, manage, reconnect, and
        // finally connect as the fallback for any other id.
        if (actionIds.Any(id => id.StartsWith("connector_action_approve_", StringComparison.Ordinal)))
        {
            if (provider == ConnectorProvider.stripeLink)
            {
                // Payment approvals keep the card's own title and subtitle.
                return (clean(card.title), clean(card.subtitle));
            }
            string operation = approvalOperation(card);
            switch (operation)
            {
                case "call_tool" or "github_request" or "github_graphql" or "shopify_graphql":
                    // Generic tool and API calls have no fixed wording per operation, so the
                    // card's own title and detail are shown.
                    return (clean(card.title), clean(card.detail));

                case "search_connected_data":
                    return (StringAcheron.format("Read %@".localized, account), StringAcheron.format("Allow %1$@ to read information for this request.".localized, assistantName));

                case "send_mail" or "create_comment" or "post_message" or "send_message" or "post_teams_message" or "send_gmail":
                    // The Account value appears in the subtitle only when it is a single token
                    // containing an @; a value such as "Work account" leaves the sender out.
                    string sender = clean(card.fields?.FirstOrDefault(field => field.label == "Account")?.value);
                    return sender.Contains('@') && !sender.Contains(' ')
                        ? ("Send a message".localized, StringAcheron.format("Allow %1$@ to send this message on %2$@ as %3$@.".localized, assistantName, account, sender))
                        : ("Send a message".localized, StringAcheron.format("Allow %1$@ to send this message on %2$@.".localized, assistantName, account));
                case "update_message":
                    return ("Edit a message".localized, StringAcheron.format("Allow %1$@ to edit this message on %2$@.".localized, assistantName, account));
                case "delete_message":
                    return ("Delete a message".localized, StringAcheron.format("Allow %1$@ to delete this message on %2$@.".localized, assistantName, account));
                default:
                    // Any other operation gets a neutral "Use …" title.
                    return (StringAcheron.format("Use %@".localized, account), StringAcheron.format("Allow %1$@ to make this change.".localized, assistantName));
            }
        }
        if (actionIds.Any(id => id.StartsWith("connector_remove_", StringComparison.Ordinal)))
        {
            return (StringAcheron.format("Disconnect %@".localized, account), StringAcheron.format("Stop %1$@ from accessing this account.".localized, assistantName));
        }
        if (actionIds.Any(id => id.StartsWith("connector_manage_", StringComparison.Ordinal)))
        {
            return (StringAcheron.format("Manage %@".localized, account), StringAcheron.format("Choose what %1$@ can access.".localized, assistantName));
        }
        if (actionIds.Any(id => id.StartsWith("connector_reconnect_", StringComparison.Ordinal)))
        {
            return (StringAcheron.format("Reconnect %@".localized, account), StringAcheron.format("Restore %1$@’s access to this account.".localized, assistantName));
        }
        return (StringAcheron.format("Connect %@".localized, account), StringAcheron.format("Choose what %1$@ can access.".localized, assistantName));
    }

    private static (string Title, string Subtitle, string Icon)? setupPresentation(MessageCard card)
    {
        var actionIds = MessageCardContent.actionIds(card);
        // Setup cards must carry exactly one action. With none or several there is no
        // presentation, and from() drops the card.
        if (actionIds.Count != 1)
        {
            return null;
        }
        switch (actionIds[0])
        {
            case "setup_open_caller_id":
                return (
                    "Set up outbound calls".localized,
                    "Verify your number so Daltalia can place calls for you. People see your caller ID and actually pick up.".localized,
                    phoneAppIcon);
            case "setup_open_call_answering":
                return (
                    "Set up call answering".localized,
                    "Daltalia can pick up the calls you miss, handle what callers need, and keep you in the loop.".localized,
                    phoneAppIcon);
            case "setup_open_introduce_daltalia":
                return (
                    "Set up Introduce Daltalia".localized,
                    "Record a short message in your own voice that plays before Daltalia answers, so callers know who they're talking to and how to talk to it.".localized,
                    "Megaphone");
            case "setup_open_browser":
                return (
                    "Browser".localized,
                    "Manage what Daltalia may do in the browser on its own: browse, sign in, and pay.".localized,
                    browserAppIcon);
            case "setup_open_making_calls":
                // The wording depends on the outbound calling mode read from user defaults when
                // the content is built. The result is stored in an immutable object, so later
                // setting changes don't alter it.
                return Observers.userDefaults.effectiveOutboundCallingMode == OutboundCallingMode.never
                    ? (
                        "Making calls is off".localized,
                        "Daltalia is set to never place calls for you. Choose Always or Ask each time under Phone settings to let it call.".localized,
                        phoneAppIcon)
                    : (
                        "Phone".localized,
                        "Daltalia can make and answer phone calls for you.".localized,
                        phoneAppIcon);
            case "setup_open_whatsapp_calls":
                // Same approach for WhatsApp, using that app's own calling mode and the
                // DesktopCalls- icon so desktopCallApp can recover the app.
                var whatsApp = DesktopCallApp.whatsApp;
                return whatsApp.effectiveCallingMode == OutboundCallingMode.never
                    ? (
                        StringAcheron.format("%@ calling is off".localized, "WhatsApp"),
                        StringAcheron.format("Daltalia is set to never place %@ calls for you. Choose Always or Ask each time to let it call.".localized, "WhatsApp"),
                        desktopCallIcon(whatsApp))
                    : (
                        whatsApp.title,
                        "Daltalia can make and answer calls.".localized,
                        desktopCallIcon(whatsApp));
            // Unknown setup ids give null, and from() then drops the card.
            default:
                return null;
        }
    }

    private static (string Title, string Subtitle)? callApprovalPresentation(MessageCard card, string assistantName)
    {
        // The card id must be "trusted_" followed by the first call_action_approve_ id. With no
        // approve action, or any other id, the result is null.
        string? actionId = MessageCardContent.actionIds(card).FirstOrDefault(id => id.StartsWith("call_action_approve_", StringComparison.Ordinal));
        if (actionId == null || clean(card.id) != $"trusted_{actionId}")
        {
            return null;
        }
        // The card title holds the number or numbers to call; E.164 parts are reformatted and the
        // rest are kept.
        string number = formatCallApprovalPhones(clean(card.title));
        string title = StringAcheron.format("Call %@".localized, number);
        if (approvalCallApp(card) is DesktopCallApp app)
        {
            return (title, StringAcheron.format("%1$@ will place this call from your %2$@.".localized, assistantName, app.title));
        }
        return (title, StringAcheron.format("%1$@ will place this call for you.".localized, assistantName));
    }

    private static DesktopCallApp? approvalCallApp(MessageCard card)
    {
        string target = clean(card.fields?.FirstOrDefault(field => field.label == "To")?.value);
        // The To field marks a WhatsApp call by ending in " · WhatsApp"; any other target is a
        // regular phone call.
        return target.EndsWith(" · WhatsApp", StringComparison.Ordinal) ? DesktopCallApp.whatsApp : null;
    }

    private static string? browserApprovalSubtitle(MessageCard card, string assistantName)
    {
        // Only the first field's label is read, so the sender's field order decides the subtitle.
        // Unknown labels give null, and from() falls back to the card subtitle.
        string label = clean(card.fields?.FirstOrDefault()?.label);
        return label switch
        {
            "Browsing" => StringAcheron.format("%1$@ will open this site and work through the task for you.".localized, assistantName),
            "Signing in" => StringAcheron.format("%1$@ will sign in with the login saved in your Credentials Vault. It never sees the password.".localized, assistantName),
            "Paying" => StringAcheron.format("%1$@ will pay with the card saved in your Credentials Vault. It never sees the number.".localized, assistantName),
            _ => null
        };
    }

    private static List<Field> callApprovalFields(MessageCard card)
    {
        // Only these four labels pass, kept in the card's field order, each shown under its
        // localized label.
        var labels = new Dictionary<string, string>
        {
            ["To"] = "To".localized,
            ["From"] = "From".localized,
            ["Purpose"] = "Purpose".localized,
            ["When"] = "When".localized
        };
        var phoneValues = new HashSet<string> { "To", "From" };
        var fields = new List<Field>();
        foreach (var field in card.fields ?? [])
        {
            string label = clean(field.label);
            if (!labels.TryGetValue(label, out string? display))
            {
                continue;
            }
            // To and From may hold several numbers joined by " · ", so they go through the phone
            // formatter. Values that are empty after trimming are dropped.
            string value = phoneValues.Contains(label) ? formatCallApprovalPhones(clean(field.value)) : clean(field.value);
            if (value.Length == 0)
            {
                continue;
            }
            fields.Add(new Field(value, $"{display}, {value}", display));
        }
        return fields;
    }

    /// <summary>
    /// Splits on " · ", formats each part that is a bare E.164 number, and rejoins with the same
    /// separator; other parts keep their original spacing. For a plus sign and eleven digits
    /// followed by " · WhatsApp", only the number changes and the suffix stays.
    /// </summary>
    private static string formatCallApprovalPhones(string value) =>
        string.Join(" · ", value.Split(" · ").Select(part =>
        {
            string number = part.Trim(' ', '\t');
            return isE164(number) ? Daltalia.formatPhoneNumber(number) : part;
        }));

    /// <summary>
    /// Needs a plus sign, a non-zero first digit, and 7 to 15 digits in total, with no spaces or
    /// punctuation.
    /// </summary>
    private static bool isE164(string value) =>
        Regex.IsMatch(value, @"^\+[1-9]\d{6,14}$");

    private static (string Title, string Subtitle)? vaultPresentation(MessageCard card)
    {
        // Only the first action id counts: it must be vault_card or start with vault_login| or
        // vault_item|. The card title names the service and must not be empty.
        string id = clean(card.actions?.FirstOrDefault()?.id);
        string service = clean(card.title);
        if (service.Length == 0 || (id != "vault_card" && !id.StartsWith("vault_login|", StringComparison.Ordinal) && !id.StartsWith("vault_item|", StringComparison.Ordinal)))
        {
            return null;
        }
        string host = displayHost(clean(card.fields?.FirstOrDefault(field => field.label == "Host")?.value));
        string owner = displayHost(clean(card.fields?.FirstOrDefault(field => field.label == "Signs in")?.value));

        if (id == "vault_card")
        {
            return ("Add a credit card".localized, StringAcheron.format("So Daltalia can pay on %@. The AI never sees the number.".localized, service));
        }
        if (id.StartsWith("vault_item|", StringComparison.Ordinal))
        {
            // The part after "vault_item|" names the entry kind. An unlisted kind gives null, and
            // from() then keeps the card's own title and subtitle.
            string? title = VaultEntryKindExtensions.from(id.Substring("vault_item|".Length)) switch
            {
                VaultEntryKind.identity => "Add your identity".localized,
                VaultEntryKind.bankAccount => "Add a bank account".localized,
                VaultEntryKind.driversLicense => "Add your driver’s license".localized,
                VaultEntryKind.passport => "Add your passport".localized,
                VaultEntryKind.socialSecurityNumber => "Add your Social Security number".localized,
                _ => null
            };
            return title is not null ? (title, StringAcheron.format("So Daltalia can fill it in on %@. The AI never sees it.".localized, host.Length != 0 ? host : service)) : null;
        }
        // A Signs in value takes precedence over the add-login text.
        if (owner.Length > 0)
        {
            return (StringAcheron.format("Allow %1$@ at %2$@".localized, service, owner), StringAcheron.format("Your %1$@ login is saved. %1$@ asks for the password at %2$@, so allow it there once.".localized, service, owner));
        }
        // Without a host, the service name stands in as the place.
        return (StringAcheron.format("Add %@ to sign in".localized, service), StringAcheron.format("On %@. The AI never sees the password.".localized, host.Length != 0 ? host : service));
    }

    private static string displayHost(string value)
    {
        string host = value;
        if (host.StartsWith("https://", StringComparison.Ordinal))
        {
            host = host.Substring(8);
        }
        if (host.StartsWith("www.", StringComparison.Ordinal))
        {
            host = host.Substring(4);
        }
        return host;
    }

    private static string? accessActionLabel(string kind, string actionId, string intent, MessageCard card)
    {
        if (kind == "vault")
        {
            // A vault_login id with more than two non-empty parts, such as
            // "vault_login|site|owner", reads Allow. "vault_login|site" and every other vault id
            // read Add.
            return actionId.StartsWith("vault_login|", StringComparison.Ordinal) && actionId.Split('|', System.StringSplitOptions.RemoveEmptyEntries).Length > 2 ? "Allow".localized : "Add".localized;
        }
        // These setup ids lead to an existing setting, so they read Manage rather than Set Up.
        if (kind == "setup" && (actionId == "setup_open_making_calls" || actionId == "setup_open_browser" || actionId == "setup_open_whatsapp_calls"))
        {
            return "Manage".localized;
        }
        // Calls setupPresentation again; any other recognised setup card reads Set Up.
        if (kind == "setup" && setupPresentation(card) is not null)
        {
            return "Set Up".localized;
        }
        if (kind == "call_approval")
        {
            // Any call-approval action that is not an approve action is the decline button.
            return actionId.StartsWith("call_action_approve_", StringComparison.Ordinal) ? "Call".localized : "Don’t call".localized;
        }
        if (kind == "connector" && actionId.StartsWith("connector_action_", StringComparison.Ordinal))
        {
            List<string> ids = new List<string> { actionId };
            // Payment approval buttons return null so from() keeps the sender's own label.
            if (connectorProviderFor(ids) == ConnectorProvider.stripeLink)
            {
                return null;
            }
            // Only the positive button gets the operation verb; neutral and negative buttons both
            // read Cancel.
            return intent == "positive" ? approvalVerb(card) : "Cancel".localized;
        }
        if (kind == "connector")
        {
            if (actionId.StartsWith("connector_connect_", StringComparison.Ordinal))
            {
                return "Connect".localized;
            }
            if (actionId.StartsWith("connector_reconnect_", StringComparison.Ordinal))
            {
                List<string> ids = new List<string> { actionId };
                // Names the surface first, then the provider inferred from this single id, then
                // the fixed name.
                return StringAcheron.format("Reconnect %@".localized, connectorSurfaceFor(card)?.displayName ?? connectorProviderFor(ids)?.displayName ?? "Daltalia");
            }
            if (actionId.StartsWith("connector_manage_", StringComparison.Ordinal))
            {
                return "Manage".localized;
            }
            if (actionId.StartsWith("connector_remove_", StringComparison.Ordinal))
            {
                return "Disconnect".localized;
            }
        }
        // Open-settings ids read Manage and request ids read Allow; an id naming no permission
        // type falls through to null.
        if (kind == "permission")
        {
            List<string> ids = new List<string> { actionId };
            if (permissionTypeFor(ids) != null)
            {
                return actionId.StartsWith("permission_open_settings_", StringComparison.Ordinal) ? "Manage".localized : "Allow".localized;
            }
        }
        // Null tells from() to keep the card's trimmed label.
        return null;
    }

    private static string approvalVerb(MessageCard card)
    {
        // The provider comes from all of the card's action ids, not only the button being
        // labelled.
        var provider = connectorProviderFor(actionIds(card));
        /// These connectors declare the verb for the person allowing the action.
        if (provider is ConnectorProvider.dropbox or ConnectorProvider.monday or ConnectorProvider.lovable or ConnectorProvider.jira or ConnectorProvider.confluence or ConnectorProvider.quickbooks or ConnectorProvider.hubspot or ConnectorProvider.googleHome)
        {
            string confirmation = clean(card.fields?.FirstOrDefault(field => field.label == "Confirmation")?.value);
            // Any Confirmation outside confirmationButtons, including an empty one, gives Allow.
            return confirmationButtons.Contains(confirmation) ? confirmation.localized : "Allow".localized;
        }

        string operation = approvalOperation(card);
        switch (operation)
        {
            case "call_tool" or "github_request" or "github_graphql" or "shopify_graphql":
                string confirmation = clean(card.fields?.FirstOrDefault(field => field.label == "Confirmation")?.value);
                return confirmationButtons.Contains(confirmation) ? confirmation.localized : "Allow".localized;

            case "search_connected_data":
                return "Allow".localized;

            // Every sending or replying operation reads Send.
            case "send_mail" or "create_comment" or "post_message" or "send_message" or "post_teams_message"
                or "send_gmail" or "send_gmail_draft" or "reply_gmail" or "forward_gmail":
                return "Send".localized;
            case "update_comment" or "update_message" or "update_project" or "update_calendar_event" or "update_block" or "update_issue" or "update_data_source" or "update_page":
                return "Save changes".localized;
            default:
                // Anything else reads Delete when the operation starts with delete_, and Save
                // otherwise, including an empty operation.
                return operation.StartsWith("delete_", StringComparison.Ordinal) ? "Delete".localized : "Save".localized;
        }
    }

    private static List<Field> approvalPreview(MessageCard card)
    {
        var provider = connectorProviderFor(actionIds(card));

        // Payment approvals show every field that has both a label and a value.
        if (provider == ConnectorProvider.stripeLink)
        {
            return (card.fields ?? []).Select(displayField).OfType<Field>().ToList();
        }

        string operation = approvalOperation(card);
        // Remote tools and the listed providers describe their action only through Preview fields,
        // and each non-empty Preview value becomes an unlabelled field.
        bool remote = operation is "call_tool" or "github_request" or "github_graphql" or "shopify_graphql";
        remote = remote || provider is ConnectorProvider.dropbox or ConnectorProvider.monday or ConnectorProvider.lovable or ConnectorProvider.jira or ConnectorProvider.confluence or ConnectorProvider.quickbooks or ConnectorProvider.hubspot or ConnectorProvider.googleHome;
        if (remote)
        {
            return (card.fields ?? []).Where(field => field.label == "Preview")
                .Select(field => clean(field.value)).Where(text => text.Length > 0)
                .Select(text => new Field(text, text)).ToList();
        }
        // Without a Details field, the card's own fields are filtered to this fixed label set in
        // card order, matched exactly and case-sensitively.
        if (!(card.fields ?? []).Any(field => field.label == "Details"))
        {
            var shown = new HashSet<string>
            {
                "To", "Cc", "Bcc", "Subject", "Title", "Summary", "Text", "Body", "Content",
                "Description", "Start", "End", "Attendees", "Location", "Add meet", "Send updates",
                "Range", "Rows", "Values", "Query"
            };
            return (card.fields ?? []).Where(field => shown.Contains(field.label ?? ""))
                .Select(displayField).OfType<Field>().ToList();
        }

        var fields = new List<Field>();
        // Maps argument keys to display labels. Several keys share a label, so an object with both
        // text and body yields two Message fields.
        var labels = new[]
        {
            ("to", "To".localized), ("cc", "Cc".localized),
            ("emailAddress", "Email".localized), ("address", "Email".localized),
            ("displayName", "Name".localized), ("name", "Name".localized),
            ("subject", "Subject".localized), ("title", "Title".localized),
            ("summary", "Summary".localized), ("text", "Message".localized),
            ("body", "Message".localized), ("content", "Message".localized),
            ("description", "Description".localized), ("dateTime", "Date".localized),
            ("date", "Date".localized), ("range", "Range".localized),
            ("url", "Link".localized), ("state", "Status".localized),
            ("query", "Search".localized), ("cell_range", "Range".localized)
        };
        // Collects fields recursively from the Details arguments. At each level it first reads the
        // known keys in table order, then visits nested objects and objects inside lists, then
        // turns rows into fields.
        void walk(Dictionary<string, object?> @object)
        {
            foreach ((string key, string display) in labels)
            {
                // A value is kept only if it isn't blank once trimmed, but the value as read,
                // untrimmed, is what gets stored.
                string? value = @object.@string(key);
                if (value != null && clean(value).Length > 0)
                {
                    fields.Add(new Field(value, $"{display}, {value}", display));
                }
            }

            // Keys are sorted ordinally, so fields from nested objects come out in a fixed order
            // whatever the dictionary's own order.
            foreach (string nestedKey in @object.Keys.OrderBy(key => key, StringComparer.Ordinal))
            {
                if (@object.map(nestedKey) is Dictionary<string, object?> nested)
                {
                    walk(nested);
                }
                foreach (var item in @object.maps(nestedKey) ?? [])
                {
                    walk(item);
                }
            }

            // Each entry under rows that is itself a list becomes one Row field, with cells joined
            // by " · " and null cells shown as empty; entries of other shapes are skipped.
            foreach (var row in (@object.list("rows") ?? []).OfType<List<object?>>())
            {
                string rendered = string.Join(" · ", row.Select(value => value?.ToString() ?? ""));
                fields.Add(new Field(rendered, $"{"Row".localized}, {rendered}", "Row".localized));
            }
        }
        walk(approvalArguments(card));
        return fields;
    }

    /// <summary>
    /// Matches a brace or underscore, a word made of C, D, G or U followed by eight or more
    /// capitals or digits, or the text internal or connector_id.
    /// </summary>
    private static readonly Regex internalDetail = new Regex(@"[{}_]|\b[CDGU][A-Z0-9]{8,}\b|internal|connector_id");

    private static string? approvalContext(MessageCard card)
    {
        string detail = clean(card.detail);
        // The detail is dropped when it is empty, starts with one of these stock lead-ins, or
        // contains anything internalDetail matches; from() then falls back to other subtitles.
        if (detail.Length == 0 || detail.StartsWith("Review the exact action", StringComparison.Ordinal)
            || detail.StartsWith("Daltalia will only use", StringComparison.Ordinal)
            || detail.StartsWith("Review what will be disconnected", StringComparison.Ordinal)
            || internalDetail.IsMatch(detail))
        {
            return null;
        }
        return detail;
    }

    private MessageCardContent()
    {
    }

    /// <summary>
    /// assistantName fills the %1$@ slot in approval and permission subtitles.
    /// </summary>
    public static MessageCardContent? from(MessageCard card, string assistantName = "Daltalia")
    {
        string id = clean(card.id);
        string kind = clean(card.kind).ToLowerInvariant();
        // A card without an id, or without a title (checked below), is never shown.
        if (id.Length == 0)
        {
            return null;
        }
        // The surface is worked out for every kind, not only connectors, and stored as found.
        var surface = connectorSurfaceFor(card);
        string resolvedKind = kind.Length == 0 ? "generic" : kind;
        // Connector cards whose inferred provider is not available to the user are dropped before
        // any text is built.
        if (resolvedKind == "connector" && connectorProviderFor(actionIds(card)) is ConnectorProvider provider && !provider.isAvailableToUser)
        {
            return null;
        }
        // These remote tool calls are also dropped unless their Confirmation field is one of
        // confirmationButtons, so they show only with a known button verb.
        if (resolvedKind == "connector" && approvalOperation(card) is "call_tool" or "github_request" or "github_graphql"
            && !confirmationButtons.Contains(clean(card.fields?.FirstOrDefault(field => field.label == "Confirmation")?.value)))
        {
            return null;
        }
        string cardTitle = clean(card.title);
        if (cardTitle.Length == 0)
        {
            return null;
        }

        // The app handles these kinds itself, so their detail is cleared and they may appear
        // without any card fields.
        bool approvalNeedsApp = resolvedKind is "connector" or "permission" or "setup" or "call_approval" or "vault";
        var setup = resolvedKind == "setup" ? setupPresentation(card) : null;
        if (resolvedKind == "setup" && setup == null) return null;
        // A call approval that is not trusted must not be presented as
        // tappable. callApprovalPresentation returns null when the card id
        // does not match its approve action, so such a card is dropped.
        var callApproval = resolvedKind == "call_approval" ? callApprovalPresentation(card, assistantName) : null;
        if (resolvedKind == "call_approval" && callApproval == null) return null;
        // Among the remaining kinds, only setup reaches the default arm with a value. Every other
        // kind gets a null presentation and uses the card's own title and subtitle.
        var presentation = resolvedKind switch
        {
            "vault" => vaultPresentation(card),
            "connector" => connectorPresentation(card, assistantName),
            "permission" => permissionPresentation(card, assistantName),
            "call_approval" => callApproval,
            _ => setup is { } presented ? (presented.Title, presented.Subtitle) : null
        };
        string title = presentation?.Title ?? cardTitle;
        string browserStatus = resolvedKind == "browser" ? clean(card.subtitle) : "";
        // Browser cards show the translated status. Connector and call approvals prefer an
        // approvalContext detail, then the derived subtitle, then the card's. Browser approvals
        // use the label-based subtitle. All other kinds use the derived subtitle or the card's.
        string? subtitle = resolvedKind == "browser" ? browserStatusText(browserStatus)
            : resolvedKind is "connector" or "call_approval"
            ? (approvalContext(card) ?? presentation?.Subtitle ?? clean(card.subtitle))
            : resolvedKind == "browser_approval" ? (browserApprovalSubtitle(card, assistantName) ?? clean(card.subtitle))
            : presentation?.Subtitle ?? clean(card.subtitle);
        // Detail is kept only for kinds the app does not handle itself.
        string detail = approvalNeedsApp || resolvedKind == "browser_approval" ? "" : clean(card.detail);
        string value = clean(card.icon);
        // Vault, setup and call-approval icons are fixed by kind, and browser approvals always use
        // the browser icon. Other kinds use the card's icon, or a per-kind fallback when it is
        // empty.
        string? icon = resolvedKind switch
        {
            "vault" => "lock",
            "setup" => setup!.Value.Icon,
            "call_approval" => approvalCallApp(card) is DesktopCallApp app ? desktopCallIcon(app) : phoneAppIcon,
            _ => resolvedKind == "browser_approval" ? browserAppIcon : (value.Length == 0 ? fallbackIcon(resolvedKind) : value)
        };
        // Only the first four fields are considered, and displayField drops any without a label or
        // a value.
        var visibleFields = (card.fields ?? []).Take(4).Select(field =>
        {
            // Call cards turn an ISO Date field into a relative day and short time. If parsing
            // fails, the field is dropped rather than shown raw.
            if (resolvedKind == "call" && field.label == "Date" && field.value is string isoDate)
            {
                if (Acheron.Date.fromISOFormatted(isoDate) is not Acheron.Date date)
                {
                    return null;
                }
                string text = $"{DateDaltalia.relativeDay(date)} · {date.shortTime}";
                return new MessageCardContent.Field(text, $"{"Date".localized}, {text}", "Date".localized);
            }
            return displayField(field);
        }).OfType<Field>().ToList();
        // Kinds without app handling need at least one displayable field, except call and browser
        // cards.
        if (!approvalNeedsApp && resolvedKind != "call" && resolvedKind != "browser" && visibleFields.Count == 0)
        {
            return null;
        }

        // Browser cards show no fields, and the app-handled kinds either build their own or show
        // none.
        var cardFields = resolvedKind == "browser" ? new List<Field>()
            : resolvedKind == "connector" ? approvalPreview(card)
            : resolvedKind == "call_approval" ? callApprovalFields(card)
            : approvalNeedsApp ? new List<Field>() : visibleFields;
        // Location comes from the first non-empty value among the first four fields labelled
        // Address or Location, ignoring case and spacing.
        string? locationValue = (card.fields ?? []).Take(4).Where(field => isLocationFieldLabel(clean(field.label)))
            .Select(field => clean(field.value)).FirstOrDefault(value => value.Length > 0);
        // Only place cards get a map thumbnail.
        var mapThumbnailReference = resolvedKind == "place" && locationValue != null
            ? MessageCardMapThumbnailReference.from(id, title, locationValue)
            : null;
        var imageReference = mapThumbnailReference == null
            ? MessageCardImageReference.from(card.imageUrl, id, resolvedKind)
            : null;
        var linkPreviewReference = mapThumbnailReference == null && imageReference == null
            ? MessageCardLinkPreviewReference.from(card.imageUrl, id)
            : null;
        var cardActions = new List<Action>();
        // Takes at most three actions before any filtering, so a dropped action is not replaced by
        // a fourth.
        foreach (var action in (card.actions ?? []).Take(3))
        {
            string actionId = clean(action.id);
            string label = clean(action.label);
            string response = clean(action.responseText);
            string rawStyle = clean(action.style).ToLowerInvariant();
            string? normalizedIntent = MessageCardContent.normalizedIntent(action.intent);
            // An explicit intent wins. Otherwise the style is mapped: primary to positive,
            // secondary to negative, anything else to neutral.
            string intent = normalizedIntent ?? MessageCardContent.legacyIntent(rawStyle);
            /// Connector confirmations may carry the provider verb shown on the buttons.
            bool providerApproval = resolvedKind == "connector"
                && id == $"trusted_{actionId}"
                && actionId.StartsWith("connector_action_approve_", StringComparison.Ordinal)
                && label == "Approve action"
                && response.StartsWith("Approve — ", StringComparison.Ordinal);
            // Needs an id, a label and a response, and the response must start with the label as
            // its own leading phrase. Only the exact connector approval shape above skips that
            // label check.
            if (actionId.Length == 0 || label.Length == 0 || response.Length == 0 || (!MessageCardContent.response(response, label) && !providerApproval))
            {
                continue;
            }
            // Call and browser cards always show Open. Other kinds use accessActionLabel and fall
            // back to the sender's label when it returns null.
            string displayLabel = resolvedKind is "call" or "browser" ? "Open".localized
                : accessActionLabel(resolvedKind, actionId, intent, card) ?? label;
            // Style follows the explicit intent, and only when there was none does the legacy
            // style decide.
            cardActions.Add(new Action(actionId, displayLabel, response, MessageCardContent.displayStyle(normalizedIntent, rawStyle), intent));
        }
        // Every kind except browser needs at least one surviving action.
        if (resolvedKind != "browser" && cardActions.Count == 0)
        {
            return null;
        }
        var orderedActions = MessageCardContent.ordered(cardActions);
        return new MessageCardContent
        {
            id = id,
            kind = resolvedKind,
            title = title,
            subtitle = subtitle,
            detail = detail,
            icon = icon,
            browserStatus = browserStatus,
            mapThumbnailReference = mapThumbnailReference,
            imageReference = imageReference,
            linkPreviewReference = linkPreviewReference,
            fields = cardFields,
            actions = orderedActions,
            connectorSurface = surface
        };
    }

    /// <summary>
    /// All text passes through here, and null becomes empty, so later checks only need to test for
    /// empty.
    /// </summary>
    private static string clean(string? value) => value?.Trim() ?? "";

    // Browser-use statuses may carry a detail after the last " · ",
    // e.g. "Working · Searching"; only the part after it is translated.
    private static string browserStatusText(string status)
    {
        // Only the last separator splits, and +3 skips the three characters of " · ". For "Working
        // · Searching", "Working · " is kept and "Searching" is looked up; it isn't in the table,
        // so it is returned unchanged.
        int separator = status.LastIndexOf(" · ", System.StringComparison.Ordinal);
        if (separator >= 0)
        {
            return status.Substring(0, separator) + " · " + browserStatusText(status.Substring(separator + 3));
        }
        // Known statuses are localized, "Stopped" gets different wording, and unknown statuses
        // pass through unchanged.
        return status switch
        {
            "Working" => "Working".localized,
            "Paused" => "Paused".localized,
            "Continuing" => "Continuing".localized,
            "Waiting for your approval" => "Waiting for your approval".localized,
            "Stopped" => "Browser stopped.".localized,
            "Completed" => "Completed".localized,
            "Sign-in needed" => "Sign-in needed".localized,
            "Allow sign-in" => "Allow sign-in".localized,
            "Card needed" => "Card needed".localized,
            "Details needed" => "Details needed".localized,
            "Sign-in rejected" => "Sign-in rejected".localized,
            "Sign-in is off" => "Sign-in is off".localized,
            "Paying is off" => "Paying is off".localized,
            "Ran out of time" => "Ran out of time".localized,
            "Timed out" => "Timed out".localized,
            "Couldn’t continue" => "Couldn’t continue".localized,
            "Couldn’t load the site" => "Couldn’t load the site".localized,
            _ => status
        };
    }

    private static bool isLocationFieldLabel(string value)
    {
        // Collapses whitespace runs and lowercases, so "LOCATION" or "Address" match but "Street
        // Address" does not.
        string normalized = String.Join(" ", value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();
        return normalized == "address" || normalized == "location";
    }

    /// <summary>
    /// Both label and value must be non-empty after trimming; the spoken text is "label, value".
    /// </summary>
    private static Field? displayField(MessageCardField field)
    {
        string label = clean(field.label);
        string value = clean(field.value);
        if (label.Length == 0 || value.Length == 0)
        {
            return null;
        }
        return new Field(value, label + ", " + value, label);
    }

    /// <summary>
    /// Used only when the card sends no icon. Unlisted kinds, including generic, get sparkles.
    /// </summary>
    private static string fallbackIcon(string kind) =>
        kind switch
        {
            "place" or "restaurant" => "mappin.and.ellipse",
            "contact" or "person" => "person.crop.circle",
            "event" or "calendar" => "calendar",
            "call" => "Phone",
            "browser" => "desktopcomputer",
            "browser_approval" => "safari",
            "daltalia_approval" or "daltalia_message_approval" => "person.2.fill",
            "connector" => "sConnectors",
            "permission" => "lock.fill",
            "product" or "shopping" => "bag",
            "link" or "web" => "link",
            _ => "sparkles"
        };

    private static string? normalizedIntent(string? value)
    {
        string normalized = clean(value).ToLowerInvariant();
        // Anything other than the three known intents, including null or blank, counts as absent
        // so legacyIntent can decide.
        return normalized is "positive" or "neutral" or "negative" ? normalized : null;
    }

    private static string legacyIntent(string style) =>
        style switch
        {
            "secondary" => "negative",
            "primary" => "positive",
            _ => "neutral"
        };

    /// <summary>
    /// Negative and neutral both render as secondary. Only positive, or a primary legacy style with
    /// no intent, renders as primary.
    /// </summary>
    private static string displayStyle(string? explicitIntent, string legacyStyle) =>
        explicitIntent switch
        {
            "positive" => "primary",
            "neutral" => "secondary",
            "negative" => "secondary",
            _ => legacyStyle == "primary" ? "primary" : "secondary"
        };

    /// <summary>
    /// Stable sort by intent: negative first, neutral next, positive last, keeping the original
    /// order within each group. [Send (positive), Cancel (negative)] becomes [Cancel, Send].
    /// </summary>
    private static List<Action> ordered(List<Action> actions) =>
        actions
            .Select((action, offset) => (Action: action, Offset: offset))
            .OrderBy(entry => actionPriority(entry.Action.intent))
            .ThenBy(entry => entry.Offset)
            .Select(entry => entry.Action)
            .ToList();

    private static int actionPriority(string intent) =>
        intent switch
        {
            "negative" => 0,
            "positive" => 2,
            _ => 1
        };

    /// <summary>
    /// True only when, after normalization, the response starts with the label and is longer than
    /// it. An empty label, or a response equal to the label, fails.
    /// </summary>
    private static bool response(string responseText, string beginsWith)
    {
        string label = normalizedContextPhrase(beginsWith);
        string response = normalizedContextPhrase(responseText);
        if (label.Length == 0 || response == label)
        {
            return false;
        }
        // Scripts written with spaces need a space after the label, so "Approve" matches "Approve
        // — now" (normalized "approve now") but not "Approved". Scripts written without spaces
        // only need the prefix.
        if (!usesSpacelessScript(label))
        {
            return response.StartsWith(label + " ", StringComparison.Ordinal);
        }
        return response.StartsWith(label, StringComparison.Ordinal);
    }

    private static string normalizedContextPhrase(string value)
    {
        // Applies compatibility normalization and lowercasing, then keeps runs of letters,
        // combining marks and decimal digits as tokens, with everything else as a separator. "Send
        // — now!" becomes "send now".
        string normalized = value.Normalize(NormalizationForm.FormKC).ToLowerInvariant();
        var tokens = new List<string>();
        var token = new StringBuilder();
        foreach (Rune rune in normalized.EnumerateRunes())
        {
            var category = Rune.GetUnicodeCategory(rune);
            if (Rune.IsLetter(rune) || category is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark or UnicodeCategory.DecimalDigitNumber)
            {
                token.Append(rune.ToString());
            }
            else if (token.Length > 0)
            {
                tokens.Add(token.ToString());
                token.Clear();
            }
        }
        if (token.Length > 0)
        {
            tokens.Add(token.ToString());
        }
        return String.Join(" ", tokens);
    }

    /// <summary>
    /// One character from any of these ranges anywhere in the label is enough to return true.
    /// </summary>
    private static bool usesSpacelessScript(string value) =>
        value.EnumerateRunes().Any(rune => rune.Value switch
        {
            >= 0x3400 and <= 0x4DBF or >= 0x4E00 and <= 0x9FFF or >= 0xF900 and <= 0xFAFF or >= 0x20000 and <= 0x323AF => true, // Han, including extension A and Han compatibility
            >= 0x3040 and <= 0x30FF or >= 0x31F0 and <= 0x31FF or >= 0xFF66 and <= 0xFF9D => true, // Japanese kana
            >= 0x1100 and <= 0x11FF or >= 0x3130 and <= 0x318F or >= 0xA960 and <= 0xA97F or >= 0xAC00 and <= 0xD7FF => true, // Hangul jamo and syllables
            >= 0x0E00 and <= 0x0EFF or >= 0x1000 and <= 0x109F or >= 0xA9E0 and <= 0xA9FF or >= 0xAA60 and <= 0xAA7F or >= 0x1780 and <= 0x17FF or >= 0x19E0 and <= 0x19FF => true, // Thai, Lao, Myanmar and Khmer
            _ => false
        });
}

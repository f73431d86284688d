/*
 * Maps each ConnectorProvider to the strings, asset names, colours, flags and limits the UI needs,
 * and converts backend identifiers back into providers. Most properties are plain switches on the
 * enum. The individual Google and Microsoft surfaces defer to ConnectorSurface, so their name,
 * products and logo come from one place. Availability combines hard-coded exclusions, two constant
 * flags and the region inferred from a phone number. Parsing goes from fromAPIValue through from,
 * which searches allCases by rawValue, so rawValue and parsing must stay in step.
 */
namespace IxvoTia;

using System.Globalization;
using Acheron;
using Microsoft.UI.Xaml.Media;
using PhoneNumbers;
using Windows.UI;

public static class ConnectorProviderExtensions {

	/// <summary>
	/// C# extension block: every member inside reads as an instance property on a ConnectorProvider
	/// value, with provider bound to the receiver.
	/// </summary>
	extension(ConnectorProvider provider) {

		// Identifier compared against incoming strings by from. Listed cases get snake_case names.
		// Every other case falls back to the enum member name as written, so renaming a member
		// changes its raw value. For example, gmail yields "gmail".
		public string rawValue =>
			provider switch {
				ConnectorProvider.appleMail => "apple_mail",
				ConnectorProvider.googleCalendar => "google_calendar",
				ConnectorProvider.googleDrive => "google_drive",
				ConnectorProvider.googleDocs => "google_docs",
				ConnectorProvider.googleSheets => "google_sheets",
				ConnectorProvider.googleSlides => "google_slides",
				ConnectorProvider.outlookMail => "outlook_mail",
				ConnectorProvider.outlookCalendar => "outlook_calendar",
				ConnectorProvider.microsoftTodo => "microsoft_todo",
				ConnectorProvider.googleWorkspace => "google_workspace",
				ConnectorProvider.microsoft365 => "microsoft_365",
				ConnectorProvider.googleHome => "google_home",
				ConnectorProvider.stripeLink => "stripe_link",
				_ => provider.ToString()
			};

		// Names of the single Google and Microsoft surfaces come from ConnectorSurface. The two
		// bundles and the fallback go through localized. Third-party brand names are returned
		// verbatim. Any case not listed, such as mcp, shows as a custom connector.
		public string displayName =>
			provider switch {
				ConnectorProvider.imessage => "iMessage",
				ConnectorProvider.appleMail => "Mail",
				ConnectorProvider.whatsapp => "WhatsApp",
				ConnectorProvider.telegram => "Telegram",
				ConnectorProvider.gmail => ConnectorSurface.gmail.displayName,
				ConnectorProvider.googleCalendar => ConnectorSurface.googleCalendar.displayName,
				ConnectorProvider.googleDrive => ConnectorSurface.googleDrive.displayName,
				ConnectorProvider.googleDocs => ConnectorSurface.googleDocs.displayName,
				ConnectorProvider.googleSheets => ConnectorSurface.googleSheets.displayName,
				ConnectorProvider.googleSlides => ConnectorSurface.googleSlides.displayName,
				ConnectorProvider.outlookMail => ConnectorSurface.outlookMail.displayName,
				ConnectorProvider.outlookCalendar => ConnectorSurface.outlookCalendar.displayName,
				ConnectorProvider.teams => ConnectorSurface.teams.displayName,
				ConnectorProvider.microsoftTodo => ConnectorSurface.microsoftTodo.displayName,
				ConnectorProvider.googleWorkspace => "Google Workspace".localized,
				ConnectorProvider.microsoft365 => "Microsoft 365".localized,
				ConnectorProvider.slack => "Slack",
				ConnectorProvider.discord => "Discord",
				ConnectorProvider.notion => "Notion",
				ConnectorProvider.linear => "Linear",
				ConnectorProvider.github => "GitHub",
				ConnectorProvider.withings => "Withings",
				ConnectorProvider.calendly => "Calendly",
				ConnectorProvider.dropbox => "Dropbox",
				ConnectorProvider.monday => "Monday",
				ConnectorProvider.lovable => "Lovable",
				ConnectorProvider.jira => "Jira",
				ConnectorProvider.confluence => "Confluence",
				ConnectorProvider.shopify => "Shopify",
				ConnectorProvider.canva => "Canva",
				ConnectorProvider.zoom => "Zoom",
				ConnectorProvider.figma => "Figma",
				ConnectorProvider.quickbooks => "QuickBooks",
				ConnectorProvider.hubspot => "HubSpot",
				ConnectorProvider.boldtrail => "BoldTrail",
				ConnectorProvider.googleHome => "Google Home",
				ConnectorProvider.granola => "Granola",
				ConnectorProvider.stripeLink => "Link",
				ConnectorProvider.plaid => "Plaid",
				ConnectorProvider.monarch => "Monarch",
				_ => "Custom Connector".localized
			};

		// Each literal entry builds a new list on every access, so callers may modify it.
		// Surface-backed entries return whatever ConnectorSurface.productList gives. The bundles
		// list their member products by name, and unknown providers report a single "Tools" entry.
		public List<String> products =>
			provider switch {
				ConnectorProvider.imessage or ConnectorProvider.whatsapp or ConnectorProvider.telegram => ["Messages"],
				ConnectorProvider.appleMail => ["Mail"],
				ConnectorProvider.gmail => ConnectorSurface.gmail.productList,
				ConnectorProvider.googleCalendar => ConnectorSurface.googleCalendar.productList,
				ConnectorProvider.googleDrive => ConnectorSurface.googleDrive.productList,
				ConnectorProvider.googleDocs => ConnectorSurface.googleDocs.productList,
				ConnectorProvider.googleSheets => ConnectorSurface.googleSheets.productList,
				ConnectorProvider.googleSlides => ConnectorSurface.googleSlides.productList,
				ConnectorProvider.outlookMail => ConnectorSurface.outlookMail.productList,
				ConnectorProvider.outlookCalendar => ConnectorSurface.outlookCalendar.productList,
				ConnectorProvider.teams => ConnectorSurface.teams.productList,
				ConnectorProvider.microsoftTodo => ["Tasks", "Lists", "Planner"],
				ConnectorProvider.googleWorkspace => ["Gmail", "Calendar", "Drive", "Docs", "Sheets", "Slides"],
				ConnectorProvider.microsoft365 => ["Outlook Mail", "Outlook Calendar", "Teams"],
				ConnectorProvider.slack => ["Messages", "Channels", "Threads"],
				ConnectorProvider.discord => ["Servers", "Channels", "Messages"],
				ConnectorProvider.notion => ["Pages", "Databases", "Comments"],
				ConnectorProvider.linear => ["Issues", "Projects"],
				ConnectorProvider.github => ["Repositories", "Issues"],
				ConnectorProvider.withings => ["Health"],
				ConnectorProvider.calendly => ["Events", "Scheduling"],
				ConnectorProvider.dropbox => ["Files", "Folders"],
				ConnectorProvider.monday => ["Boards", "Items", "Updates"],
				ConnectorProvider.lovable => ["Projects", "Workspaces"],
				ConnectorProvider.jira => ["Issues", "Projects", "Comments"],
				ConnectorProvider.confluence => ["Pages", "Spaces", "Comments"],
				ConnectorProvider.shopify => ["Products", "Orders", "Customers", "Inventory"],
				ConnectorProvider.canva => ["Designs", "Folders", "Assets"],
				ConnectorProvider.zoom => ["Meetings", "Recordings", "Transcripts"],
				ConnectorProvider.figma => ["Files", "Comments"],
				ConnectorProvider.quickbooks => ["Invoices", "Customers", "Bills", "Reports"],
				ConnectorProvider.hubspot => ["Contacts", "Companies", "Deals", "Tickets"],
				ConnectorProvider.boldtrail => ["Contacts", "Tasks", "Appointments", "Campaigns"],
				ConnectorProvider.googleHome => ["Devices", "Rooms", "History"],
				ConnectorProvider.granola => ["Meeting notes", "Transcripts"],
				ConnectorProvider.stripeLink => ["Link"],
				ConnectorProvider.plaid => ["Banks", "Cards", "Loans", "Investments"],
				ConnectorProvider.monarch => ["Accounts", "Transactions", "Budgets", "Investments"],
				_ => ["Tools"]
			};

		// Asset names follow a "Connector" plus brand pattern, except stripeLink, which uses
		// "ConnectorLink". Surface-backed cases defer to ConnectorSurface. Unlisted cases produce
		// an empty name.
		public string logoAssetName =>
			provider switch {
				ConnectorProvider.imessage => "ConnectorIMessage",
				ConnectorProvider.appleMail => "ConnectorAppleMail",
				ConnectorProvider.whatsapp => "ConnectorWhatsApp",
				ConnectorProvider.telegram => "ConnectorTelegram",
				ConnectorProvider.gmail => ConnectorSurface.gmail.logoAssetName,
				ConnectorProvider.googleCalendar => ConnectorSurface.googleCalendar.logoAssetName,
				ConnectorProvider.googleDrive => ConnectorSurface.googleDrive.logoAssetName,
				ConnectorProvider.googleDocs => ConnectorSurface.googleDocs.logoAssetName,
				ConnectorProvider.googleSheets => ConnectorSurface.googleSheets.logoAssetName,
				ConnectorProvider.googleSlides => ConnectorSurface.googleSlides.logoAssetName,
				ConnectorProvider.outlookMail => ConnectorSurface.outlookMail.logoAssetName,
				ConnectorProvider.outlookCalendar => ConnectorSurface.outlookCalendar.logoAssetName,
				ConnectorProvider.teams => ConnectorSurface.teams.logoAssetName,
				ConnectorProvider.microsoftTodo => ConnectorSurface.microsoftTodo.logoAssetName,
				ConnectorProvider.googleWorkspace => "ConnectorGoogleWorkspace",
				ConnectorProvider.microsoft365 => "ConnectorMicrosoft365",
				ConnectorProvider.slack => "ConnectorSlack",
				ConnectorProvider.discord => "ConnectorDiscord",
				ConnectorProvider.notion => "ConnectorNotion",
				ConnectorProvider.linear => "ConnectorLinear",
				ConnectorProvider.github => "ConnectorGitHub",
				ConnectorProvider.withings => "ConnectorWithings",
				ConnectorProvider.calendly => "ConnectorCalendly",
				ConnectorProvider.dropbox => "ConnectorDropbox",
				ConnectorProvider.monday => "ConnectorMonday",
				ConnectorProvider.lovable => "ConnectorLovable",
				ConnectorProvider.jira => "ConnectorJira",
				ConnectorProvider.confluence => "ConnectorConfluence",
				ConnectorProvider.shopify => "ConnectorShopify",
				ConnectorProvider.canva => "ConnectorCanva",
				ConnectorProvider.zoom => "ConnectorZoom",
				ConnectorProvider.figma => "ConnectorFigma",
				ConnectorProvider.quickbooks => "ConnectorQuickBooks",
				ConnectorProvider.hubspot => "ConnectorHubSpot",
				ConnectorProvider.boldtrail => "ConnectorBoldTrail",
				ConnectorProvider.googleHome => "ConnectorGoogleHome",
				ConnectorProvider.granola => "ConnectorGranola",
				ConnectorProvider.stripeLink => "ConnectorLink",
				ConnectorProvider.plaid => "ConnectorPlaid",
				ConnectorProvider.monarch => "ConnectorMonarch",
				_ => ""
			};

		// True for logos whose artwork already contains its own backdrop. Only the four messaging
		// providers also get a clear tile in logoTileColor. Dropbox, Jira, Confluence, Canva and
		// Zoom keep the default white tile.
		public bool logoIncludesBackground =>
			provider switch {
				ConnectorProvider.imessage or
				ConnectorProvider.appleMail or
				ConnectorProvider.whatsapp or
				ConnectorProvider.telegram or
				ConnectorProvider.dropbox or
				ConnectorProvider.jira or
				ConnectorProvider.confluence or
				ConnectorProvider.canva or
				ConnectorProvider.zoom => true,
				_ => false
			};

		// Tile behind the logo. The messaging providers are transparent, Discord and Granola use
		// fixed brand RGB values, and everything else sits on white.
		public Color logoTileColor =>
			provider switch {
				ConnectorProvider.imessage or
				ConnectorProvider.appleMail or
				ConnectorProvider.whatsapp or
				ConnectorProvider.telegram => ColorAcheron.clear,
				ConnectorProvider.discord => ColorAcheron.rgb(0x5865F2),
				ConnectorProvider.granola => ColorAcheron.rgb(0xB2C248),
				_ => ColorAcheron.white
			};

		// Only Withings, Calendly and Plaid are flagged read-only; every other provider reports
		// false.
		public bool isReadOnly =>
			provider switch {
				ConnectorProvider.withings or ConnectorProvider.calendly or ConnectorProvider.plaid => true,
				_ => false
			};

		// Set for the providers whose catalog has to come from the backend rather than from this
		// table.
		public bool requiresBackendCatalog =>
			provider switch {
				ConnectorProvider.telegram or
				ConnectorProvider.canva or
				ConnectorProvider.zoom or
				ConnectorProvider.figma or
				ConnectorProvider.quickbooks or
				ConnectorProvider.hubspot or
				ConnectorProvider.boldtrail or
				ConnectorProvider.googleHome or
				ConnectorProvider.granola or
				ConnectorProvider.monarch => true,
				_ => false
			};

		// Only Monday signs in as a desktop browser; every other provider returns false.
		public bool signsInAsDesktopBrowser =>
			provider == ConnectorProvider.monday;

		// Google and Microsoft surfaces and bundles, Slack, Notion and GitHub allow up to 5
		// accounts. Every other provider allows 1.
		public int accountLimit =>
			provider switch {
				ConnectorProvider.gmail or
				ConnectorProvider.googleCalendar or
				ConnectorProvider.googleDrive or
				ConnectorProvider.googleDocs or
				ConnectorProvider.googleSheets or
				ConnectorProvider.googleSlides or
				ConnectorProvider.outlookMail or
				ConnectorProvider.outlookCalendar or
				ConnectorProvider.teams or
				ConnectorProvider.microsoftTodo or
				ConnectorProvider.googleWorkspace or
				ConnectorProvider.microsoft365 or
				ConnectorProvider.slack or
				ConnectorProvider.notion or
				ConnectorProvider.github => 5,
				_ => 1
			};

		// Re-reads Observers.user.phoneNumber on each access, so the result follows changes to the
		// current user's number.
		public bool isAvailableToUser =>
			isAvailable(provider, Observers.user.phoneNumber);
	}

	/// <summary>
	/// Decides whether a provider may be offered for a given phone number. Unlisted providers are
	/// always available.
	/// </summary>
	public static bool isAvailable(this ConnectorProvider provider, string phoneNumber) {
		// The two bundles and Discord are rejected before any region lookup, whatever the number.
		if (provider is ConnectorProvider.googleWorkspace or ConnectorProvider.microsoft365 or ConnectorProvider.discord)
			return false;
		// Both pending flags are constant true, so Lovable and Plaid currently always evaluate to
		// false. Link needs a number resolving to "US", and Plaid would need "US" or "CA". An
		// unparsable number gives a null region and fails both checks.
		return provider switch {
			ConnectorProvider.lovable => !lovableHiddenPendingProductionClientId,
			ConnectorProvider.stripeLink => regionID(phoneNumber) == "US",
			ConnectorProvider.plaid => !plaidHiddenPendingProductionApproval &&
				(regionID(phoneNumber) is "US" or "CA"),
			_ => true
		};
	}

	/// <summary>
	/// Builds a new list on every access, in Enum.GetValues order. It leaves out the same three
	/// providers that isAvailable blocks outright, plus mcp.
	/// </summary>
	public static List<ConnectorProvider> firstParty =>
		allCases.Where(provider =>
			provider is not (ConnectorProvider.googleWorkspace or ConnectorProvider.microsoft365 or ConnectorProvider.discord)
				and not ConnectorProvider.mcp
		).ToList();

	public static bool plaidHiddenPendingProductionApproval => true;

	public static bool lovableHiddenPendingProductionClientId => true;

	/// <summary>
	/// Linear, case-sensitive search of allCases by exact rawValue. Returns null when nothing
	/// matches. Casting to nullable first lets FirstOrDefault yield null instead of the enum's
	/// default value.
	/// </summary>
	public static ConnectorProvider? from(string raw) =>
		allCases.Cast<ConnectorProvider?>().FirstOrDefault(provider => provider.Value.rawValue == raw);

	/// <summary>
	/// Accepts looser backend strings than from: surrounding whitespace and letter case are
	/// ignored, and several aliases are recognised.
	/// </summary>
	public static ConnectorProvider? fromAPIValue(string apiValue) {
		// Normalising first lets " MCP_x " and "mcp_x" take the same branch below.
		var normalized = apiValue.Trim().ToLowerInvariant();
		// Any value with the mcp_ prefix maps to the single mcp case, whatever follows the prefix.
		if (normalized.StartsWith("mcp_", StringComparison.Ordinal)) {
			return ConnectorProvider.mcp;
		}

		// Aliases map onto the bundles. For example, " Google-Workspace " becomes
		// "google-workspace" and then googleWorkspace, and "outlook" becomes microsoft365, not
		// outlookMail. Anything else is looked up by rawValue, e.g. "apple_mail" gives appleMail.
		return normalized switch {
			"google" or "google_workspace" or "google-workspace" => ConnectorProvider.googleWorkspace,
			"microsoft" or "microsoft_365" or "microsoft-365" or "outlook" => ConnectorProvider.microsoft365,
			_ => from(normalized)
		};
	}

	/// <summary>
	/// Enum.GetValues allocates a new array on each call, so callers iterating repeatedly pay that
	/// cost each time.
	/// </summary>
	public static ConnectorProvider[] allCases => Enum.GetValues<ConnectorProvider>();

	/// <summary>
	/// Returns the region code for the number, or null when parsing fails.
	/// </summary>
	private static string? regionID(string phoneNumber) {
		try {
			// The device's current region serves as the default, so a number without a country
			// prefix is read as local to that region.
			var parsed = Daltalia.phoneNumberKit.Parse(phoneNumber, RegionInfo.CurrentRegion.TwoLetterISORegionName);
			// The region is taken from the parsed number itself, so an explicit +1 number can
			// resolve to "US" or "CA" regardless of the device region.
			return Daltalia.phoneNumberKit.GetRegionCodeForNumber(parsed);
		} catch (NumberParseException) {
			// Parse failures are absorbed here, so availability checks treat a bad number as
			// having no region instead of throwing.
			return null;
		}
	}
}

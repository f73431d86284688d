/*
 * Turns backend JSON dictionaries into immutable connector models: catalog items, their account
 * connections, capabilities and authorization starts. Enums travel as snake_case wire strings, and
 * each extension class maps between member and string; unknown strings become null or a documented
 * default rather than failing. ConnectorCatalogItem.fromJSON parses one entry and its embedded
 * connection, and accounts fans an entry out into one item per live connection through replacing.
 * Desktop state is resolved at read time by combining server fields with DesktopMessaging.shared,
 * so liveDesktopIssue, isMacOffline and needsAttention can change without new JSON. The
 * hasSamePresentation methods let callers skip refreshes when nothing visible changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia {
    public static class ConnectorAuthFlowExtensions {
        extension(ConnectorAuthFlow flow) {
            // Members without an explicit arm use their C# member name as the wire string, so
            // desktop and mcp travel as "desktop" and "mcp".
            public string rawValue => flow switch {
                ConnectorAuthFlow.oauthRedirect => "oauth_redirect",
                ConnectorAuthFlow.plaidLink => "plaid_link",
                ConnectorAuthFlow.apiKey => "api_key",
                _ => flow.ToString()
            };
        }

        /// <summary>
        /// Casting to the nullable type makes FirstOrDefault return null for an unmatched string
        /// instead of the enum's zero member; from("api_key") gives apiKey, from("bogus") gives
        /// null.
        /// </summary>
        public static ConnectorAuthFlow? from(string raw) => Enum.GetValues<ConnectorAuthFlow>().Cast<ConnectorAuthFlow?>().FirstOrDefault(flow => flow.Value.rawValue == raw);
    }

    public static class ConnectorProviderWriteAccessExtensions {
        extension(ConnectorProviderWriteAccess access) {
            public string rawValue => access switch {
                ConnectorProviderWriteAccess.notSupported => "not_supported",
                ConnectorProviderWriteAccess.needsAuthorization => "needs_authorization",
                _ => access.ToString()
            };
        }

        /// <summary>
        /// Same nullable search as the auth flow lookup; an unknown string yields null, which the
        /// connection parser turns into the enum's zero value.
        /// </summary>
        public static ConnectorProviderWriteAccess? from(string raw) => Enum.GetValues<ConnectorProviderWriteAccess>().Cast<ConnectorProviderWriteAccess?>().FirstOrDefault(access => access.Value.rawValue == raw);
    }

    public static class DesktopIssueExtensions {
        extension(DesktopIssue issue) {
            // Every member without its own arm shares "whatsapp_offline", so
            // from("whatsapp_offline") returns the first such member in declaration order.
            public string rawValue => issue switch {
                DesktopIssue.fullDiskAccess => "full_disk_access",
                DesktopIssue.whatsappReconnect => "whatsapp_reconnect",
                DesktopIssue.telegramReconnect => "telegram_reconnect",
                _ => "whatsapp_offline"
            };

            /// The Desktop Status label this issue announces, so virtual account rows
            /// can show it without holding the Desktop's identity.
            public string listLabel => issue switch {
                DesktopIssue.fullDiskAccess => "Full Disk Access required".localized,
                DesktopIssue.whatsappReconnect or DesktopIssue.telegramReconnect => "Needs attention".localized,
                _ => "Unavailable".localized
            };

            // Only telegramReconnect gets the verb "Reconnect", matching hasAction and the
            // explanation text that tells the user to click it.
            public string actionTitle => issue switch {
                DesktopIssue.fullDiskAccess => "Full Disk Access required".localized,
                DesktopIssue.whatsappReconnect => "Needs attention".localized,
                DesktopIssue.telegramReconnect => "Reconnect".localized,
                _ => "Unavailable".localized
            };

            public string explanation => issue switch {
                DesktopIssue.fullDiskAccess => "On the connected Mac, open System Settings > Privacy & Security > Full Disk Access, enable Daltalia, then quit and reopen Daltalia.".localized,
                DesktopIssue.whatsappReconnect => "WhatsApp on the connected Mac needs to be linked again. Open Daltalia on that Mac and scan the QR code.".localized,
                DesktopIssue.telegramReconnect => "Telegram signed Daltalia out, so Daltalia can’t read or send messages. Click Reconnect and sign in again with your number.".localized,
                _ => "WhatsApp on the connected Mac is offline. Open Daltalia on that Mac and check its internet connection.".localized
            };

            // Only the Telegram sign-out has something the user can trigger from here; every other
            // issue is fixed on the Mac itself.
            public bool hasAction => issue == DesktopIssue.telegramReconnect;
        }

        /// <summary>
        /// Inverse of rawValue by linear search over all members, returning null when no member's
        /// raw value equals the input.
        /// </summary>
        public static DesktopIssue? from(string raw) => Enum.GetValues<DesktopIssue>().Cast<DesktopIssue?>().FirstOrDefault(issue => issue.Value.rawValue == raw);

        /// The issue whose listed label this is, if any.
        public static DesktopIssue? fromStatusLabel(string label) {
            // Labels are compared after localization, so the input must come from the same
            // localized strings. Both reconnect issues share "Needs attention", so that label maps
            // back to whichever of the two is declared first.
            if (label == null) return null;
            return Enum.GetValues<DesktopIssue>().Cast<DesktopIssue?>().FirstOrDefault(issue => issue.Value.listLabel == label);
        }
    }

    public static class ConnectorPlaidModeExtensions {
        extension(ConnectorPlaidMode mode) {
            // The member name itself is the wire value, which is why from below accepts exactly
            // "connect" and "update".
            public string rawValue => mode.ToString();
        }

        public static ConnectorPlaidMode? from(string raw) => raw switch {
            "connect" => ConnectorPlaidMode.connect,
            "update" => ConnectorPlaidMode.update,
            _ => null
        };
    }

    public static class ConnectorGranolaKeyScopeExtensions {
        extension(ConnectorGranolaKeyScope scope) {
            // Wire value is the member name as written in C#.
            public string rawValue => scope.ToString();
        }
    }

    public static class ConnectorNotifications {
        /// <summary>
        /// Constant names, read through properties, that callers use to identify desktop messaging
        /// events.
        /// </summary>
        public static string desktopMessagingStatusDidChange => "desktopMessagingStatusDidChange";
        public static string desktopMessagingDidConnect => "desktopMessagingDidConnect";
    }

    /// <summary>
    /// One linked account of a provider, parsed leniently: only id and a recognised provider are
    /// required, and every other field falls back to a default or null.
    /// </summary>
    public sealed class ConnectorConnection {
        public readonly string desktopDeviceId;
        public readonly bool? desktopOnline;
        public readonly DesktopIssue? desktopIssue;

        public readonly string desktopAccountId;
        public readonly string whatsappHost;
        public readonly bool? whatsappCallsOnline;

        public readonly string id;
        public readonly ConnectorProvider provider;
        public readonly string generation;
        public readonly ConnectorStatus status;
        public readonly string accountLabel;
        public readonly List<string> products;
        public readonly bool readOnly;
        public readonly ConnectorPermission toolReads;
        public readonly ConnectorPermission toolWrites;
        public readonly ConnectorProviderWriteAccess providerWriteAccess;
        public readonly string errorCode;
        public readonly Date? lastWebhookAt;
        public readonly Date? createdAt;
        public readonly Date? updatedAt;

        /// <summary>
        /// Private so construction goes through fromJSON, which has already validated id and
        /// provider.
        /// </summary>
        ConnectorConnection(Dictionary<string, object> json, string id, ConnectorProvider provider) {
            this.id = id;
            this.desktopDeviceId = json.@string("desktopDeviceId");
            this.desktopOnline = json.@bool("desktopOnline");
            // An absent issue becomes "", which no raw value equals, so desktopIssue ends up null
            // rather than a guessed issue.
            this.desktopIssue = DesktopIssueExtensions.from(json.@string("desktopIssue") ?? "");

            this.desktopAccountId = json.@string("desktopAccountId");
            this.whatsappHost = json.@string("whatsappHost");
            this.whatsappCallsOnline = json.@bool("whatsappCallsOnline");
            this.provider = provider;
            this.generation = ConnectorJSON.@string(json, "generation", "syncGeneration", "sync_generation");
            // A missing or unrecognised status is treated as error, so a malformed payload shows
            // up as a problem instead of as connected.
            this.status = ConnectorStatusExtensions.from(ConnectorJSON.@string(json, "status") ?? "error") ?? ConnectorStatus.error;
            this.accountLabel = ConnectorJSON.@string(json, "accountLabel", "account_label") ?? "";
            // Without a products list the connection inherits the provider's full product list.
            this.products = ConnectorJSON.strings(json, "products") ?? provider.products;
            this.readOnly = ConnectorJSON.@bool(json, "readOnly", "read_only") ?? false;
            // Reads default to always and writes to ask; an unrecognised permission string gets
            // the same default as a missing one.
            this.toolReads = ConnectorPermissionExtensions.from(ConnectorJSON.@string(json, "toolReads", "tool_reads") ?? "always") ?? ConnectorPermission.always;
            this.toolWrites = ConnectorPermissionExtensions.from(ConnectorJSON.@string(json, "toolWrites", "tool_writes") ?? "ask") ?? ConnectorPermission.ask;
            // A missing value becomes not_supported; an unrecognised one yields null, which
            // GetValueOrDefault turns into the enum's zero member.
            this.providerWriteAccess = ConnectorProviderWriteAccessExtensions.from(ConnectorJSON.@string(json, "providerWriteAccess", "provider_write_access") ?? "not_supported").GetValueOrDefault();
            this.errorCode = ConnectorJSON.@string(json, "errorCode");
            this.lastWebhookAt = ConnectorJSON.date(json, "lastWebhookAt");
            this.createdAt = ConnectorJSON.date(json, "createdAt", "created_at");
            this.updatedAt = ConnectorJSON.date(json, "updatedAt", "updated_at");
        }

        public static ConnectorConnection fromJSON(Dictionary<string, object> json) {
            // Returns null when id (under any of its three spellings) or provider is missing, or
            // when the provider string is not a known API value.
            var id = ConnectorJSON.@string(json, "id", "connectorId", "connector_id");
            if (id == null) return default;
            var rawProvider = ConnectorJSON.@string(json, "provider");
            if (rawProvider == null) return default;
            if (ConnectorProviderExtensions.fromAPIValue(rawProvider) is not { } provider) return default;
            return new ConnectorConnection(json, id, provider);
        }

        /// <summary>
        /// Compares every field except desktopAccountId and the three timestamps, so a payload that
        /// only bumps updatedAt or lastWebhookAt counts as unchanged. Products must match element
        /// by element and in order.
        /// </summary>
        public bool hasSamePresentation(ConnectorConnection other) => this.desktopDeviceId == other.desktopDeviceId && this.desktopOnline == other.desktopOnline && this.desktopIssue == other.desktopIssue && this.whatsappHost == other.whatsappHost && this.whatsappCallsOnline == other.whatsappCallsOnline && this.id == other.id && this.provider == other.provider && this.generation == other.generation && this.status == other.status && this.accountLabel == other.accountLabel && this.products.SequenceEqual(other.products) && this.readOnly == other.readOnly && this.toolReads == other.toolReads && this.toolWrites == other.toolWrites && this.providerWriteAccess == other.providerWriteAccess && this.errorCode == other.errorCode;

        public bool isUsable => this.status == ConnectorStatus.connected;
        /// <summary>
        /// Telegram counts as on-computer whatever whatsappHost says; WhatsApp does only when
        /// hosted on "computer".
        /// </summary>
        public bool isOnComputer => this.whatsappHost == "computer" || this.provider == ConnectorProvider.telegram;
        /// <summary>
        /// Off-computer connections always have a Mac; on-computer ones need a non-empty device id
        /// other than "computer". A Telegram connection with no desktopDeviceId gives false.
        /// </summary>
        public bool hasMac => !this.isOnComputer || (!((this.desktopDeviceId ?? "") == "") && this.desktopDeviceId != "computer");
    }

    /// <summary>
    /// Being a record gives == value equality over canRead and canWrite, which hasSamePresentation
    /// relies on.
    /// </summary>
    public sealed record ConnectorCapabilities {
        public readonly bool canRead;
        public readonly bool canWrite;

        public ConnectorCapabilities(Dictionary<string, object> json, bool readOnly) {
            // A null capabilities dictionary is treated as empty, so both values come from the
            // defaults below.
            var caps = json ?? new Dictionary<string, object> { };
            this.canRead = ConnectorJSON.@bool(caps, "read") ?? true;
            // Without an explicit "write" flag, writing is allowed unless read-only; with readOnly
            // true and no flag, canWrite is false, while "write": true still overrides.
            this.canWrite = ConnectorJSON.@bool(caps, "write") ?? !readOnly;
        }
    }

    /// <summary>
    /// One row of the connector list: a provider plus optional connection. Items are never mutated;
    /// replacing builds a copy with another connection.
    /// </summary>
    public sealed class ConnectorCatalogItem {
        public readonly ConnectorProvider provider;
        public readonly string providerId;
        public readonly string displayName;
        public readonly List<string> products;
        public readonly ConnectorAuthFlow authFlow;
        public readonly ConnectorCapabilities capabilities;
        public readonly ConnectorConnection connection;
        public readonly string kind;
        public readonly string serverUrl;
        public readonly string linkFlow;

        public bool hasSamePresentation(ConnectorCatalogItem other) {
            // Both null counts as equal, exactly one null as different, otherwise the connections'
            // own presentation comparison decides.
            var compared = (this.connection, other.connection) switch {
                (null, null) => true,
                (var connection, var otherConnection) when connection != null && otherConnection != null => connection.hasSamePresentation(otherConnection),
                _ => false
            };

            return this.provider == other.provider && this.providerId == other.providerId && this.displayName == other.displayName && this.products.SequenceEqual(other.products) && this.authFlow == other.authFlow && this.linkFlow == other.linkFlow && this.capabilities == other.capabilities && this.kind == other.kind && this.serverUrl == other.serverUrl && compared;
        }

        /// <summary>
        /// Builds a catalog entry purely from provider metadata, with no connection and a null
        /// linkFlow; used for defaults.
        /// </summary>
        public ConnectorCatalogItem(ConnectorProvider provider) {
            this.provider = provider;
            this.providerId = provider.rawValue;
            this.displayName = provider.displayName;
            this.products = provider.products;
            this.authFlow = defaultAuthFlow(provider);
            this.capabilities = new ConnectorCapabilities(null, provider.isReadOnly);
            this.connection = null;
            // Only the mcp provider gets a kind here; other providers leave it null.
            this.kind = provider == ConnectorProvider.mcp ? "mcp" : null;
            this.serverUrl = null;
        }

        public ConnectorCatalogItem(ConnectorProvider provider, string providerId, string displayName, List<string> products, ConnectorAuthFlow authFlow, ConnectorCapabilities capabilities, ConnectorConnection connection, string kind, string serverUrl, string linkFlow = null) {
            this.linkFlow = linkFlow;
            this.provider = provider;
            this.providerId = providerId;
            this.displayName = displayName;
            this.products = products;
            this.authFlow = authFlow;
            this.capabilities = capabilities;
            this.connection = connection;
            this.kind = kind;
            this.serverUrl = serverUrl;
        }

        /// <summary>
        /// Returns null when the provider is missing or unknown; providerId keeps the raw string
        /// exactly as sent.
        /// </summary>
        public static ConnectorCatalogItem fromJSON(Dictionary<string, object> json) {
            var rawProvider = ConnectorJSON.@string(json, "provider");
            if (rawProvider == null) return default;
            if (ConnectorProviderExtensions.fromAPIValue(rawProvider) is not { } provider) return default;

            // The embedded connection is parsed only when it is a dictionary, and may still be
            // null if it lacks an id or provider.
            var connection = ConnectorJSON.dictionary(json, "connection") is { } connectionJSON ? ConnectorConnection.fromJSON(connectionJSON) : null;
            // Capabilities default to read-only when either the provider or the parsed connection
            // is read-only; a missing or unknown auth flow falls back to defaultAuthFlow. linkFlow
            // is read only under its camelCase key.
            return new ConnectorCatalogItem(provider, rawProvider, ConnectorJSON.@string(json, "displayName", "display_name") ?? provider.displayName, ConnectorJSON.strings(json, "products") ?? provider.products, ConnectorAuthFlowExtensions.from(ConnectorJSON.@string(json, "authFlow", "auth_flow") ?? "") ?? defaultAuthFlow(provider), new ConnectorCapabilities(ConnectorJSON.dictionary(json, "capabilities"), provider.isReadOnly || (connection?.readOnly ?? false)), connection, ConnectorJSON.@string(json, "kind"), ConnectorJSON.@string(json, "serverUrl", "server_url"), ConnectorJSON.@string(json, "linkFlow"));
        }

        public bool isCustomMcp => this.provider == ConnectorProvider.mcp || this.kind == "mcp";
        /// <summary>
        /// A null connection gives a null status, which is not connected, so this is false.
        /// </summary>
        public bool isConnected => this.connection?.status == ConnectorStatus.connected;
        /// <summary>
        /// WhatsApp qualifies only with the "whatsapp_code" link flow; Telegram always does.
        /// </summary>
        public bool linksAnywhere => this.provider == ConnectorProvider.telegram || (this.provider == ConnectorProvider.whatsapp && this.linkFlow == "whatsapp_code");

        public DesktopIssue? liveDesktopIssue {
            get {
                if (this.connection != null && this.connection.isOnComputer) {
                    if (!this.isConnected) return null;
                    // On-computer connections report an issue only while connected: the server's
                    // issue wins, and an explicit desktopOnline of false with no issue becomes
                    // whatsappOffline; null or true online state gives null.
                    return this.connection.desktopIssue ?? (this.connection.desktopOnline == false ? DesktopIssue.whatsappOffline : null);
                }
                // For other connections the local desktop messaging state is consulted first; a
                // status label that maps back to an issue takes priority over server fields.
                if (this.connection?.id is { } connectionId) {
                    if (DesktopIssueExtensions.fromStatusLabel(DesktopMessaging.shared.desktopStatusLabel(connectionId)) is { } issue) return issue;
                    // When this device owns the connection but its label maps to no issue, local
                    // state says there is none, so stale server fields are ignored.
                    if (DesktopMessaging.shared.ownsConnection(connectionId)) return null;
                }
                // An offline Mac is reported through isMacOffline rather than as an issue, so the
                // server's issue is hidden here.
                if (this.connection?.desktopOnline == false) return null;
                return this.connection?.desktopIssue;
            }
        }

        public bool isMacOffline {
            get {
                // True only for connected items whose Mac is explicitly offline and not
                // on-computer. The connection is never null when isOnComputer is read, because a
                // null connection makes desktopOnline differ from false first.
                if (!this.isConnected || this.connection?.desktopOnline != false || this.connection.isOnComputer) return false;
                // A connection owned by this device is not reported as a remote Mac being offline.
                if (this.connection?.id is { } connectionId && DesktopMessaging.shared.ownsConnection(connectionId)) return false;
                // An active desktop issue takes over, so at most one of issue and offline is
                // shown.
                return this.liveDesktopIssue == null;
            }
        }

        public bool needsAttention {
            get {
                if (this.liveDesktopIssue != null || this.isMacOffline) return true;
                // Besides desktop problems, reauthorization, suspension and error statuses flag
                // the item; a missing connection gives false.
                return this.connection?.status is ConnectorStatus.reauthorizationRequired or ConnectorStatus.suspended or ConnectorStatus.error;
            }
        }

        /// <summary>
        /// Prefers the server's host name, falling back to a generic localized label when serverUrl
        /// is absent or unparseable.
        /// </summary>
        public string mcpSubtitle => this.serverHost ?? "Custom Connector".localized;

        public string serverHost {
            get {
                // Relative or malformed URLs give null, since only an absolute Uri has a host to
                // show.
                if (this.serverUrl == null || !Uri.TryCreate(this.serverUrl, UriKind.Absolute, out var url)) return null;
                return url.Host;
            }
        }

        public int connectedServiceCount {
            get {
                // Zero unless connected; otherwise the connection's own product count, falling
                // back to the catalog's count when the connection lists none. Connection products
                // [] with three catalog products gives 3.
                if (!this.isConnected) return 0;
                var imported = this.connection?.products ?? new List<string> { };
                return imported.Count == 0 ? this.products.Count : imported.Count;
            }
        }

        /// <summary>
        /// Copies every field except the connection, including capabilities computed from the
        /// original connection.
        /// </summary>
        public ConnectorCatalogItem replacing(ConnectorConnection connection) => new ConnectorCatalogItem(this.provider, this.providerId, this.displayName, this.products, this.authFlow, this.capabilities, connection, this.kind, this.serverUrl, this.linkFlow);

        /// <summary>
        /// Fans one catalog entry out into one item per account. An unparseable entry gives an
        /// empty list; one without a "connections" list, or a custom MCP entry, gives the single
        /// parsed item.
        /// </summary>
        public static List<ConnectorCatalogItem> accounts(Dictionary<string, object> json) {
            if (fromJSON(json) is not { } item) return new List<ConnectorCatalogItem> { };
            if (json.maps("connections") is not { } rawConnections || item.isCustomMcp) return new List<ConnectorCatalogItem> { item };

            // Drops connections that fail to parse (OfType removes the nulls) and those still
            // disconnecting.
            var connections = rawConnections.Select(ConnectorConnection.fromJSON).OfType<ConnectorConnection>().Where(connection => connection.status != ConnectorStatus.disconnecting).ToList();
            // If nothing survives, one item with a null connection is kept so the provider still
            // appears unconnected; three connections with one disconnecting and one lacking an id
            // give one item.
            return (connections.Count == 0 ? new List<ConnectorConnection>(new ConnectorConnection[] { null }) : connections).Select(item.replacing).ToList();
        }

        /// <summary>
        /// Local messaging and mail providers use the desktop flow, Plaid its link flow, Granola an
        /// API key, mcp its own flow, and every other provider OAuth redirect.
        /// </summary>
        static ConnectorAuthFlow defaultAuthFlow(ConnectorProvider provider) => provider switch {
            ConnectorProvider.imessage or ConnectorProvider.whatsapp or ConnectorProvider.telegram or ConnectorProvider.appleMail => ConnectorAuthFlow.desktop,
            ConnectorProvider.plaid => ConnectorAuthFlow.plaidLink,
            ConnectorProvider.granola => ConnectorAuthFlow.apiKey,
            ConnectorProvider.mcp => ConnectorAuthFlow.mcp,
            _ => ConnectorAuthFlow.oauthRedirect
        };

        /// <summary>
        /// Built once when the class is initialized: one bare item per first-party provider that
        /// can be shown without a backend catalog.
        /// </summary>
        public static readonly List<ConnectorCatalogItem> defaults = ConnectorProviderExtensions.firstParty.Where(provider => !provider.requiresBackendCatalog).Select(provider => new ConnectorCatalogItem(provider)).ToList();
    }

    /// <summary>
    /// Server instructions for starting an auth flow; the verifier is optional and the other three
    /// fields are required.
    /// </summary>
    public sealed class ConnectorAuthorization {
        public readonly ConnectorAuthFlow flow;
        public readonly string connectionId;
        public readonly string startPath;
        public readonly string completionVerifier;

        ConnectorAuthorization(ConnectorAuthFlow flow, string connectionId, string startPath, string completionVerifier) {
            this.flow = flow;
            this.connectionId = connectionId;
            this.startPath = startPath;
            this.completionVerifier = completionVerifier;
        }

        /// <summary>
        /// Returns null when the flow is missing or unknown, when connectionId is missing, or when
        /// startPath is missing or empty.
        /// </summary>
        public static ConnectorAuthorization fromJSON(Dictionary<string, object> json) {
            var rawFlow = ConnectorJSON.@string(json, "flow");
            if (rawFlow == null) return default;
            if (ConnectorAuthFlowExtensions.from(rawFlow) is not { } flow) return default;
            var connectionId = ConnectorJSON.@string(json, "connectionId", "connection_id");
            if (connectionId == null) return default;
            var startPath = ConnectorJSON.@string(json, "startPath", "start_path");
            if (startPath == null || startPath.Length == 0) return default;
            return new ConnectorAuthorization(flow, connectionId, startPath, ConnectorJSON.@string(json, "completionVerifier", "completion_verifier"));
        }

        /// <summary>Authorization returns a relative path. Pin it to Daltalia's own service
        /// origin so a compromised backend can never send a web view to an
        /// arbitrary page.</summary>
        public Uri startURL {
            // startPath is resolved against the account service URL, so an absolute path replaces
            // the base and is then rejected by the https and host checks. Any parse failure also
            // yields null, which callers must handle.
            get {
                if (!Uri.TryCreate(Config.accountServiceURLString, UriKind.Absolute, out var baseUrl) || !Uri.TryCreate(baseUrl, this.startPath, out var url) || url.Scheme.ToLowerInvariant() != "https" || !string.Equals(url.Host, baseUrl.Host, StringComparison.OrdinalIgnoreCase)) return null;
                return url;
            }
        }
    }

    /// <summary>
    /// Maps the snake_case wire strings to check statuses, with "not_needed" becoming notNeeded and
    /// any other string null.
    /// </summary>
    public static class McpCheckStatusRaw {
        public static McpCheckStatus? from(string rawValue) => rawValue switch {
            "ok" => McpCheckStatus.ok,
            "warning" => McpCheckStatus.warning,
            "skipped" => McpCheckStatus.skipped,
            "not_needed" => McpCheckStatus.notNeeded,
            _ => null
        };
    }
}

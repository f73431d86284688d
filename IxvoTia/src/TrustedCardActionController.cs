using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia {
	/// <summary>
	/// Runs the part of a connector or permission card action that happens on this computer before
	/// the choice is sent: connecting, reconnecting, managing or removing a connector, and choosing a
	/// device permission. The chat sends the card action only when this reports success; the
	/// connector settings changed on the way travel with it (takeConnectorChanges).
	/// </summary>
	internal sealed class TrustedCardActionController {
		readonly ConnectorAuthorizationController authorization = new();
		List<ConnectorSettingChange> connectorChanges = [];

		static readonly string[] connectorIntents = { "connect", "reconnect", "manage", "remove" };

		/// <summary>The intent and the provider part of a connector action id, e.g. ("manage", "gmail").</summary>
		static (string intent, string target)? connectorAction(string actionId) {
			// Text after the first '|' is extra data on the action id, as in MessageCardContent.
			string id = actionId.Split('|')[0];
			foreach (var intent in connectorIntents) {
				string prefix = "connector_" + intent + "_";
				if (id.StartsWith(prefix, StringComparison.Ordinal) && id.Length > prefix.Length)
					return (intent, id.Substring(prefix.Length));
			}
			return null;
		}

		static PermissionType? permissionType(string actionId) =>
			Enum.GetValues<PermissionType>().Cast<PermissionType?>().FirstOrDefault(type =>
				actionId == "permission_request_" + PermissionTypeDaltalia.get_rawValue(type!.Value) ||
				actionId == "permission_open_settings_" + PermissionTypeDaltalia.get_rawValue(type!.Value));

		public bool handles(MessageCardSelection selection) => selection.kind switch {
			"connector" => connectorAction(selection.actionId) is not null,
			"permission" => permissionType(selection.actionId) is not null,
			_ => false
		};

		/// <summary>The changes gathered by the last action; reading them clears them.</summary>
		public List<ConnectorSettingChange> takeConnectorChanges() {
			var taken = connectorChanges;
			connectorChanges = [];
			return taken;
		}

		public void perform(MessageCardSelection selection, AEViewController from, Action<bool> completion) {
			connectorChanges = [];
			if (selection.kind == "permission" && permissionType(selection.actionId) is { } type) {
				choosePermission(type, from, completion);
				return;
			}
			if (connectorAction(selection.actionId) is not { } action) {
				completion(false);
				return;
			}
			withCatalog(catalog => {
				// An MCP server is named by "mcp_" plus its provider id; every other provider by its raw value.
				var items = catalog.Where(item => action.target.StartsWith("mcp_", StringComparison.Ordinal)
					? item.isCustomMcp && action.target == "mcp_" + item.providerId
					: item.provider.rawValue == action.target).ToList();
				var item = items.FirstOrDefault(candidate => candidate.connection is not null) ?? items.FirstOrDefault();
				if (item is null) {
					completion(false);
					return;
				}
				switch (action.intent) {
					case "manage": manage(item, items, from, completion); break;
					case "remove": remove(item, from, completion); break;
					default: connect(item, action.intent == "reconnect", from, completion); break;
				}
			}, () => completion(false));
		}

		static void withCatalog(Action<List<ConnectorCatalogItem>> success, Action failure) {
			if (ConnectorAPI.cachedCatalog is { } cached) {
				success(cached);
				return;
			}
			ConnectorAPI.catalog(success, _ => failure());
		}

		void connect(ConnectorCatalogItem item, bool reconnecting, AEViewController from, Action<bool> completion) {
			var was = item.connection;
			Action<ConnectorStartResult> authorize = result => authorization.start(result, from, false, (connection, error) => {
				if (connection is { status: ConnectorStatus.connected }) {
					note(connection.id, was is null ? null : new ConnectorUserSetting(was), new ConnectorUserSetting(connection));
					completion(true);
				} else {
					if (error is not null && !ConnectorAuthorizationController.AuthorizationError.isCancelled(error))
						showError(from, error.Message);
					completion(false);
				}
			});
			Action<string> failed = reason => { showError(from, reason); completion(false); };
			if (reconnecting && was is not null) ConnectorAPI.reconnect(was.id, authorize, failed, was.generation);
			else ConnectorAPI.connect(item.provider, authorize, failed);
		}

		void manage(ConnectorCatalogItem item, List<ConnectorCatalogItem> accounts, AEViewController from, Action<bool> completion) {
			var detail = new ConnectorDetailViewController(item, accounts.Where(account => account.connection is not null).ToList());
			var opened = detail.userSettings;
			// The settings are compared when the sheet closes; nothing changed means nothing to send.
			var navigation = new TrustedCardNavigationController(detail, () => {
				connectorChanges = detail.userSettingChanges(opened);
				completion(connectorChanges.Count > 0);
			});
			from.present(navigation);
		}

		void remove(ConnectorCatalogItem item, AEViewController from, Action<bool> completion) {
			if (item.connection is not { } connection) {
				completion(false);
				return;
			}
			new Alert(StringAcheron.format("Disconnect %@".localized, item.displayName), null, Alert.Style.alert)
				.addAction("Cancel".localized, Alert.ActionStyle.cancel, () => completion(false))
				.addAction("Disconnect".localized, Alert.ActionStyle.destructive, () =>
					ConnectorAPI.disconnect(connection.id, updated => {
						note(connection.id, new ConnectorUserSetting(connection), null);
						completion(true);
					}, reason => { showError(from, reason); completion(false); }))
				.present(from);
		}

		static void choosePermission(PermissionType type, AEViewController from, Action<bool> completion) {
			var before = (PermissionTypeDaltalia.get_readAccess(type), PermissionTypeDaltalia.get_writeAccess(type), PermissionTypeDaltalia.get_accessLevel(type));
			var detail = new PermissionDetailViewController(type);
			// The choice counts once the sheet closes with some access level changed.
			from.present(new TrustedCardNavigationController(detail, () =>
				completion(before != (PermissionTypeDaltalia.get_readAccess(type), PermissionTypeDaltalia.get_writeAccess(type), PermissionTypeDaltalia.get_accessLevel(type)))));
		}

		/// <summary>Records a connection's change the way the connector detail screen reports it.</summary>
		void note(string id, ConnectorUserSetting was, ConnectorUserSetting now) {
			string label = now?.accountLabel ?? was?.accountLabel;
			string from = was?.state ?? "disconnected", to = now?.state ?? "disconnected";
			if (from != to)
				connectorChanges.Add(new ConnectorSettingChange { connectorId = id, accountLabel = label, setting = "state", from = from, to = to });
		}

		static void showError(AEViewController from, string message) =>
			new Alert("Couldn’t update connector".localized, ConnectorErrorCopy.message(message), Alert.Style.alert)
				.addAction("OK".localized, Alert.ActionStyle.@default, null)
				.present(from);
	}
}

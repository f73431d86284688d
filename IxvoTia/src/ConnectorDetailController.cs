/*
 * Most actions set busy, send one ConnectorAPI request, and in its callbacks either swap the
 * returned connection into the screen or clear busy and show the error. Actions that need consent
 * pass a ConnectorStartResult to the shared authorization controller and continue in its
 * completion. refresh reloads state: with a connection it requests the catalog and the connection
 * status side by side, and without one it falls back to refreshCatalog. Permission changes go
 * through applyToolCalls, which either updates them directly or runs authorization first and
 * applies them afterwards with the new generation. vc is read without null checks, so it must be
 * set before any method runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Acheron;
using Windows.UI.Core;

namespace IxvoTia
{
    /** Drives the hosted ConnectorDetailViewController through vc: loads the accounts of its
        provider, connects, reconnects, resumes and disconnects them, and changes their tool
        permissions. A successful response is swapped into the screen; a failure shows an error. */
    public class ConnectorDetailController
    {
        public ConnectorDetailViewController vc;
        /// <summary>
        /// One authorization controller serves every consent flow started here.
        /// </summary>
        private readonly ConnectorAuthorizationController authorization = new ConnectorAuthorizationController();

        public void refresh()
        {
            // Without a connection there is no status to query, so the catalog becomes the only
            // source of state.
            var connection = vc.item.connection;
            if (connection == null)
            {
                refreshCatalog();
                return;
            }
            Action<List<ConnectorCatalogItem>> loadAccounts = items => vc.loadAccounts(accounts(items));
            // A failed catalog load is ignored on this path. The status request still runs and
            // reports its own errors.
            Action<string> failAccounts = _ => { };
            ConnectorAPI.catalog(loadAccounts, failAccounts);
            // The two requests run independently, so the account list and the status replacement
            // may arrive in either order.
            ConnectorAPI.status(connection.id, vc.replaceConnection, vc.showError);
        }

        /** The connected accounts returned by the backend for this screen's provider.
            Multiple accounts may share a provider; custom MCPs match on their provider id. */
        private List<ConnectorCatalogItem> accounts(List<ConnectorCatalogItem> items)
        {
            ConnectorCatalogItem current = vc.item;
            // Where keeps catalog order and drops unconnected entries, so an empty result means
            // the provider has no live account.
            return items.Where(candidate =>
            {
                if (candidate.connection == null) return false;
                return current.isCustomMcp
                    ? candidate.providerId == current.providerId
                    : candidate.provider == current.provider;
            }).ToList();
        }

        public void addAccount()
        {
            // If the screen refuses another account, the method returns without setting busy.
            if (!vc.canAddAccount) return;
            vc.setBusy(true);
            Action<ConnectorStartResult> begin = result =>
            {
                // The id of the connection started for the new account is recorded on the screen
                // while authorization runs. Each outcome below clears it.
                vc.provisionalAccountId = result.connection.id;
                Action<ConnectorConnection, Exception> completion = (connection, error) =>
                {
                    if (connection != null)
                    {
                        vc.provisionalAccountId = null;
                        vc.replaceConnection(connection);
                        vc.setBusy(false);
                        refresh();
                        return;
                    }
                    vc.setBusy(false);
                    // After a cancelled consent, the connection started for it is disconnected
                    // without a generation. The screen refreshes whether that disconnect succeeds
                    // or fails.
                    if (ConnectorAuthorizationController.AuthorizationError.isCancelled(error))
                    {
                        Action<ConnectorConnection> success = _ => { vc.provisionalAccountId = null; refresh(); };
                        Action<string> failed = _ => { vc.provisionalAccountId = null; refresh(); };
                        ConnectorAPI.disconnect(result.connection.id, success, failed, null);
                        return;
                    }
                    // Any other failure shows its message and refreshes.
                    vc.provisionalAccountId = null;
                    vc.showError(error?.Message ?? "");
                    refresh();
                };
                // Passes true here, whereas runAuthorization passes false.
                authorization.start(result, vc, true, completion);
            };
            Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
            ConnectorAPI.connect(vc.item.provider, begin, failure);
        }

        public void connect()
        {
            // Accounts that link anywhere go through the link screen instead of an API connect.
            if (vc.item.linksAnywhere)
            {
                relink();
                return;
            }
            var status = vc.item.connection?.status;
            // suspended resumes the connection; pending, reauthorizationRequired, disconnected and
            // error reconnect the existing one. Any other status, connected included, or no
            // connection at all starts a new connection.
            if (status.HasValue)
            {
                switch (status.Value)
                {
                    case ConnectorStatus.suspended:
                        resumeExisting();
                        return;
                    case ConnectorStatus.pending:
                    case ConnectorStatus.reauthorizationRequired:
                    case ConnectorStatus.disconnected:
                    case ConnectorStatus.error:
                        startExisting();
                        return;
                }
            }
            startNew();
        }

        /** An account linked on this computer reported that it must be reconnected; linking it again repairs it. */
        public void fixDesktopIssue()
        {
            if (vc.item.connection?.isOnComputer ?? false)
            {
                var issue = vc.desktopIssue;
                // Only the two reconnect issues act, and only on a connection that is on this
                // computer. Every other case does nothing.
                if (issue == DesktopIssue.whatsappReconnect || issue == DesktopIssue.telegramReconnect)
                {
                    relink();
                }
            }
        }

        private void relink()
        {
            // Pushes the link screen with animation. When it reports a linked connection, the
            // screen takes it and then refreshes.
            vc.navigationController?.pushViewController(
                ConnectorsController.linkViewController(vc.item, connection =>
                {
                    vc.replaceConnection(connection);
                    refresh();
                }, null),
                true);
        }

        /// <summary>
        /// A null side means no change: updatePermissions fills it from the current connection.
        /// </summary>
        public void setReadToolCalls(ConnectorPermission policy) => applyToolCalls(policy, null);
        public void setWriteToolCalls(ConnectorPermission policy) => applyToolCalls(null, policy);
        /// <summary>
        /// Behaves exactly like setWriteToolCalls.
        /// </summary>
        public void setToolCalls(ConnectorPermission policy) => setWriteToolCalls(policy);

        public void confirmDisconnect(ConnectorCatalogItem account)
        {
            var connection = account.connection;
            if (connection == null) return;
            string name = connection.accountLabel.Trim();
            // The trimmed account label is used only when it is non-blank and the screen holds
            // more than one account; otherwise the screen title is used. Example: with two
            // accounts and a label present, the sheet names that label; with one account, it names
            // the title.
            string display = name.Length == 0 || vc.accounts.Count <= 1 ? vc.titleName : name;
            new Alert(
                StringAcheron.format(StringAcheron.get_localized("Disconnect %@?"), display),
                StringAcheron.get_localized("Mitra will stop using this account."),
                Alert.Style.actionSheet)
                .addAction(StringAcheron.get_localized("Cancel"), Alert.ActionStyle.cancel)
                .addAction(StringAcheron.get_localized("Disconnect"), Alert.ActionStyle.destructive, () =>
                {
                    vc.setBusy(true);
                    Action<ConnectorConnection> success = _ =>
                    {
                        vc.setBusy(false);
                        vc.removeAccount(connection.id);
                        // The screen closes once no accounts remain, and always after a custom MCP
                        // is disconnected.
                        if (vc.accounts.Count == 0 || account.isCustomMcp)
                            vc.navigationController?.popViewController(true);
                    };
                    Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
                    // The connection's generation is sent, as with reconnect, write-access and
                    // permission requests.
                    ConnectorAPI.disconnect(connection.id, success, failure, connection.generation);
                })
                .present(vc);
        }

        private void applyToolCalls(ConnectorPermission? reads, ConnectorPermission? writes)
        {
            var connection = vc.item.connection;
            if (connection == null) return;
            // A read-only connection always has writes forced to never, even for a reads-only
            // change. For example, setReadToolCalls(p) on such a connection sends reads p and
            // writes never.
            var effectiveWrites = connection.readOnly ? ConnectorPermission.never : writes;
            // Turning write tools on for a connection with no write scopes opens the re-authorization
            // consent (it adds write scopes); no reads change is applied yet on that path.
            if (effectiveWrites.HasValue && effectiveWrites.Value != ConnectorPermission.never
                && connection.providerWriteAccess == ConnectorProviderWriteAccess.needsAuthorization)
            {
                grantWriteAccess(reads, effectiveWrites.Value);
                return;
            }
            updatePermissions(reads, effectiveWrites);
        }

        private void grantWriteAccess(ConnectorPermission? reads, ConnectorPermission writes)
        {
            var connection = vc.item.connection;
            // Write access is requested only for a connected connection. Otherwise the method
            // returns without setting busy or showing anything.
            if (connection == null || connection.status != ConnectorStatus.connected) return;
            vc.setBusy(true);
            // The requested writes and reads travel into runAuthorization and are applied once
            // consent completes.
            Action<ConnectorStartResult> begin = result => runAuthorization(result, writes, reads);
            Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
            ConnectorAPI.requestWriteAccess(connection.id, begin, failure, connection.generation);
        }

        private void updatePermissions(ConnectorPermission? reads, ConnectorPermission? writes)
        {
            var connection = vc.item.connection;
            if (connection == null) return;
            // Both values are always sent. A null side falls back to the connection's current
            // policy, so setReadToolCalls(p) sends p with the existing toolWrites.
            var r = reads ?? connection.toolReads;
            var w = writes ?? connection.toolWrites;
            vc.setBusy(true);
            Action<ConnectorConnection> success = updated => { vc.setBusy(false); vc.replaceConnection(updated); };
            Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
            ConnectorAPI.updatePermissions(connection.id, r, w, success, failure, connection.generation);
        }

        // MARK: - start a connection

        private void startNew()
        {
            vc.setBusy(true);
            Action<ConnectorStartResult> begin = result => runAuthorization(result);
            Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
            // Starts a fresh connection for the provider, while startExisting reconnects the
            // current id with its generation.
            ConnectorAPI.connect(vc.item.provider, begin, failure);
        }

        private void startExisting()
        {
            var connection = vc.item.connection;
            if (connection == null) return;
            vc.setBusy(true);
            Action<ConnectorStartResult> begin = result => runAuthorization(result);
            Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
            ConnectorAPI.reconnect(connection.id, begin, failure, connection.generation);
        }

        private void resumeExisting()
        {
            var connection = vc.item.connection;
            if (connection == null) return;
            vc.setBusy(true);
            Action<ConnectorConnection> success = updated =>
            {
                vc.replaceConnection(updated);
                // If resuming leaves the connection needing reauthorization or in error, the flow
                // goes straight on to reconnecting with busy still on; otherwise busy ends here.
                if (updated.status == ConnectorStatus.reauthorizationRequired || updated.status == ConnectorStatus.error)
                    startExisting();
                else
                    vc.setBusy(false);
            };
            Action<string> failure = reason => { vc.setBusy(false); vc.showError(reason); };
            ConnectorAPI.resume(connection.id, success, failure);
        }

        // MARK: - authorization

        private void runAuthorization(ConnectorStartResult result,
            ConnectorPermission? applyWrites = null, ConnectorPermission? applyReads = null)
        {
            // The connection from the start result is shown while authorization runs.
            vc.replaceConnection(result.connection);
            Action<ConnectorConnection, Exception> completion = (connection, error) =>
            {
                if (connection != null)
                {
                    // When writes were requested, busy stays on until the follow-up permission
                    // update finishes. Reads that were not given default to the new connection's
                    // current reads.
                    if (applyWrites.HasValue)
                    {
                        var writes = applyWrites.Value;
                        var reads = applyReads ?? connection.toolReads;
                        enableWritesAfterAuthorization(connection, reads, writes);
                    }
                    else
                    {
                        vc.setBusy(false);
                        vc.replaceConnection(connection);
                    }
                }
                else
                {
                    // On any failure, cancellation included, busy ends and the screen refreshes;
                    // the message is shown only for errors other than cancellation.
                    vc.setBusy(false);
                    if (!ConnectorAuthorizationController.AuthorizationError.isCancelled(error))
                        vc.showError(error?.Message ?? "");
                    refresh();
                }
            };
            authorization.start(result, vc, false, completion);
        }

        // After re-authorization, apply the requested permissions against the new connection generation.
        private void enableWritesAfterAuthorization(ConnectorConnection connection,
            ConnectorPermission reads, ConnectorPermission writes)
        {
            string generation = connection.generation;
            // Without a generation on the re-authorized connection, no update is sent. The
            // connection is still shown and an invalid-response error appears.
            if (String.IsNullOrEmpty(generation))
            {
                vc.setBusy(false);
                vc.replaceConnection(connection);
                vc.showError(StringAcheron.get_localized("The connector response was invalid."));
                return;
            }
            vc.replaceConnection(connection);
            Action<ConnectorConnection> success = updated => { vc.setBusy(false); vc.replaceConnection(updated); };
            // A failed update shows its reason and then refreshes.
            Action<string> failure = reason =>
            {
                vc.setBusy(false);
                vc.showError(reason);
                refresh();
            };
            ConnectorAPI.updatePermissions(connection.id, reads, writes, success, failure, generation);
        }

        // MARK: - catalog refresh

        private void refreshCatalog()
        {
            // Without a connection, live accounts are shown first. Failing that, a built-in
            // provider loads the first catalog entry with the same provider. A custom MCP with no
            // accounts left calls onChanged and closes the screen. A built-in provider with no
            // matching entry leaves the screen unchanged.
            Action<List<ConnectorCatalogItem>> loadAccounts = items =>
            {
                var current = vc.item;
                var liveAccounts = accounts(items);
                if (liveAccounts.Count > 0)
                {
                    vc.loadAccounts(liveAccounts);
                    return;
                }
                if (!current.isCustomMcp)
                {
                    var first = items.FirstOrDefault(item => item.provider == current.provider);
                    if (first != null)
                    {
                        vc.load(first);
                        return;
                    }
                }
                if (current.isCustomMcp)
                {
                    vc.onChanged?.Invoke();
                    vc.navigationController?.popViewController(true);
                }
            };
            // Unlike the catalog request in refresh, a failure here shows the error.
            ConnectorAPI.catalog(loadAccounts, vc.showError);
        }
    }
}

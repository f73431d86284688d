/*
 * Adds a custom MCP connector from the add screen held in vc. save checks the trimmed name and
 * URL, then either connects at once with the typed credentials in manual mode, or first probes the
 * URL and, if the probe reports no problem, connects with empty credentials. Connecting may return
 * a start result; in that case the shared authorization controller finishes the flow before the
 * saved item reaches the screen's onSaved. Every callback reads vc again when it runs, so results
 * that arrive after vc is cleared are dropped.
 */
using System;
using Acheron;
using Windows.UI.Core;

namespace IxvoTia
{
    /** Drives the hosted AddMcpViewController through vc:
        validate → probe → connectMcp → (authorization if the server asks for it) → completion. */
    public class AddMcpController
    {
        /// <summary>
        /// When this is null, save returns at once and pending callbacks do nothing.
        /// </summary>
        public AddMcpViewController vc;
        private readonly ConnectorAuthorizationController authorization = new ConnectorAuthorizationController();

        public void save(string name, string url, string apiKey, string clientId, string clientSecret)
        {
            var c = vc;
            if (c == null) return;
            name = name.Trim();
            url = url.Trim();
            // Names must be 1 to 64 characters after trimming, so a name made only of spaces is
            // rejected.
            if (name.Length == 0 || name.Length > 64)
            {
                c.showError(StringAcheron.get_localized("Enter a name for this connector."));
                return;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Scheme.ToLowerInvariant() != "https")
            {
                c.showError(StringAcheron.get_localized("Enter a public HTTPS URL."));
                return;
            }
            // Manual mode skips the probe. It is the only path that sends the key and client
            // credentials the user typed.
            if (c.manual)
            {
                connect(name, url, apiKey, clientId, clientSecret);
                return;
            }
            c.showChecking();
            Action<McpProbe> success = probe =>
            {
                var current = vc;
                // The probe result is applied only if the field still holds the probed URL. If the
                // user edited the field meanwhile, the stale result only clears the checks.
                if (current != null && current.draftUrl.Trim() == url)
                {
                    current.show(probe);
                    if (probe.problem == null)
                    {
                        Action proceed = () =>
                        {
                            if (vc?.probe != null) connect(name, url, "", "", "");
                        };
                        // Connecting starts after a 0.6 second delay, and only if the screen still
                        // exists and still holds a probe.
                        DispatchQueue.main.asyncAfter(0.6, proceed);
                    }
                }
                else current?.clearChecks();
            };
            Action<string> failure = reason =>
            {
                vc?.clearChecks();
                vc?.showError(reason);
            };
            ConnectorAPI.probeMcp(url, success, failure);
        }

        public void continueAnyway() => vc?.showManual();

        private void connect(string name, string url, string apiKey, string clientId, string clientSecret)
        {
            vc?.setBusy(true);
            Action<ConnectorCatalogItem, ConnectorStartResult> success = (item, start) =>
            {
                var controller = vc;
                if (controller == null) return;
                // A null start result means no authorization is needed, so busy ends and the item
                // is reported as saved at once.
                if (start == null)
                {
                    controller.setBusy(false);
                    controller.onSaved?.Invoke(item);
                    return;
                }
                Action<ConnectorConnection, Exception> completion = (connection, error) =>
                {
                    var current = vc;
                    if (current == null) return;
                    current.setBusy(false);
                    // The reported item carries the connection returned by authorization. A
                    // cancelled authorization clears busy and shows nothing.
                    if (connection != null) current.onSaved?.Invoke(item.replacing(connection));
                    else if (!ConnectorAuthorizationController.AuthorizationError.isCancelled(error))
                        current.showError(error?.Message ?? "");
                };
                authorization.start(start, controller, false, completion);
            };
            Action<string> failure = reason =>
            {
                vc?.setBusy(false);
                vc?.showError(reason);
            };
            ConnectorAPI.connectMcp(name, url, apiKey, clientId, clientSecret, success, failure);
        }
    }
}

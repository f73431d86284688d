using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Drives the connectors screen. It loads the connector catalog and opens the detail screen for connected rows. For the other rows it runs linking or authorization, and it adds new MCP servers.
/// </summary>
public class ConnectorsController
{
    public ConnectorsViewController vc;

    /// <summary>
    /// Falls back to the built-in defaults until the host has sent a catalog.
    /// </summary>
    List<ConnectorCatalogItem> catalog = ConnectorAPI.cachedCatalog ?? ConnectorCatalogItem.defaults;

    bool connecting;

    ConnectorSurface? connectingSurface;

    readonly ConnectorAuthorizationController authorization = new();

    /// <summary>Shows the cached catalog first and then the host's. A failed fetch keeps what is already shown.</summary>
    public void refresh()
    {
        var cached = ConnectorAPI.cachedCatalog;
        if (cached is not null) apply(cached);
        // A failed fetch is ignored. The list keeps what it already shows.
        ConnectorAPI.catalog(apply, _ => { });
    }

    /// <summary>Adds a new MCP connector, a server of your own. Its detail screen opens after saving.</summary>
    public void onAddTapped()
    {
        var add = new AddMcpViewController();
        add.onSaved = finishAdding;
        vc?.navigationController?.pushViewController(add, true);
    }

    /// <summary>
    /// Connected rows open their detail screen and the other rows start connecting. `forCalls` is the calls app the user tapped from, if any.
    /// </summary>
    public void onConnectorTapped(ConnectorRow row, DesktopCallApp? forCalls = null)
    {
        if (row.opensDetail) openDetail(row.item, row.accounts, row.surface);
        else connect(row.item, row.surface, forCalls);
    }

    /// <summary>Opens the browser permissions screen.</summary>
    public void onBrowserTapped()
    {
        vc?.navigationController?.pushViewController(new BrowserPermissionsViewController(), true);
    }

    public void onDaltaliaLinkTapped()
    {
        vc?.navigationController?.pushViewController(new MitraLinkPermissionsViewController(), true);
    }

    /// <summary>If the calls app's carrier account is in the catalog but not connected, that account is connected first for the app. Otherwise the app's call settings open.</summary>
    public void onDesktopCallsTapped(DesktopCallApp app)
    {
        var carrier = app.carrier;
        var row = ConnectorRow.rows(catalog, new List<ConnectorSurface> { carrier }).FirstOrDefault();
        // A carrier that is missing from the catalog, or already connected, opens the call
        // settings.
        if (row is { isConnected: false }) onConnectorTapped(row, app);
        else pushDesktopCalls(app);
    }

    void pushDesktopCalls(DesktopCallApp app)
    {
        var calls = new DesktopCallsViewController(app);
        calls.onConnectCarrier = () =>
        {
            var row = ConnectorRow.rows(catalog, new List<ConnectorSurface> { app.carrier }).FirstOrDefault();
            if (row is null) return;
            // The calls screen is popped without animation so that the link or detail screen
            // appears in its place.
            calls.navigationController?.popViewController(false);
            // A carrier account already connected on this computer goes straight to connect, even
            // when its row would open the detail screen.
            if (row.item.connection?.isOnComputer == true) connect(row.item, row.surface, app);
            else onConnectorTapped(row, app);
        };
        vc?.navigationController?.pushViewController(calls, true);
    }

    /// <summary>Runs after a link when the provider carries a calls app.
    /// It fills in the app's calling and answering modes where they are unset, or lifts them from never when the link was made for calls. Any change is synced to the host.
    /// It then sets the new connection's permissions. Re-linking the same connection keeps its permissions.</summary>
    public static void applyLinkDefaults(ConnectorCatalogItem item, DesktopCallApp? forCalls, ConnectorConnection previous, Action<ConnectorCatalogItem> completion)
    {
        // Only providers that carry a calls app get defaults. Anything else, or an item without a
        // connection, completes unchanged.
        if (item.connection is not { } c
            || DesktopCallApp.allCases.Cast<DesktopCallApp?>().FirstOrDefault(app => app.Value.carrier.provider == item.provider) is not { } carrierApp) { completion(item); return; }
        var sent = new Dictionary<string, string>();
        if (carrierApp.callingMode is not { } mode
            || (forCalls is not null && mode == OutboundCallingMode.never))
        {
            // Linking outside of calls writes the enum's default. Linking for calls writes
            // ask, which lifts a never mode so the link can be used at once.
            OutboundCallingMode sendingMode = forCalls is null ? default : OutboundCallingMode.ask;
            carrierApp.callingMode = sendingMode;
            sent[carrierApp.callingKey] = sendingMode.rawValue;
        }
        if (carrierApp.answeringMode is not { } am
            || (forCalls is not null && am == DesktopAnsweringMode.never))
        {
            DesktopAnsweringMode answeringMode = forCalls is null ? default : DesktopAnsweringMode.missed;
            carrierApp.answeringMode = answeringMode;
            sent[carrierApp.answeringKey] = answeringMode.rawValue;
        }
        // One host call for both settings.
        if (sent.Count > 0) DaltaliaAPI.syncPermissions(sent);
        // Re-linking the same connection id keeps the permissions the user already set. Only a new
        // connection gets them written.
        if (previous is not null && previous.id == c.id) { completion(item); return; }
        // A link made for calls asks each time. Any other link is always allowed. The
        // same value is passed for both permission arguments.
        var permissions = forCalls is null ? ConnectorPermission.always : ConnectorPermission.ask;
        // If the permission update fails, the item still completes with its unchanged connection,
        // so the flow is never left hanging.
        ConnectorAPI.updatePermissions(c.id, permissions, permissions, updated => completion(item.replacing(updated)), _ => completion(item), c.generation);
    }

    /// <summary>Opens the phone screen.</summary>
    public void onPhoneTapped()
    {
        vc?.navigationController?.pushViewController(new PhoneViewController(), true);
    }

    /// <summary>For a phone-only permission, shows a code to scan for setup on the phone and asks the host to nudge the phone. If the OS has denied the permission, opens system settings. Any other permission opens its detail screen.</summary>
    public void onPermissionTapped(PermissionType type)
    {
        if (type.isPhoneOnly)
        {
            var nav = vc?.navigationController;
            // A second tap while the code screen is already on top does nothing, so the screen is
            // not stacked twice.
            if (nav is null || nav.topViewController is DesktopMobileDownloadViewController) return;
            var download = new DesktopMobileDownloadViewController();
            download.destinationURL = new Uri($"{Config.joinBaseURLString}/setup/{type.rawValue}");
            download.heading = type.title;
            download.instruction = "Scan with your camera".localized;
            nav.pushViewController(download, true);
            DaltaliaAPI.requestHealthSetup(type.rawValue, sent =>
            {
                if (!sent) return;
                // The instruction changes only once the host reports that the nudge reached the
                // phone. Until then it stays as "Scan with your camera".
                download.instruction = $"{(Observers.user.phoneIsAndroid ? "Check your phone.".localized : "Check your iPhone.".localized)}\n{"Scan with your camera".localized}";
            });
            return;
        }
        if (type.osDenied) { openSystemSettings(type); return; }
        var controller = new PermissionDetailViewController(type);
        vc?.navigationController?.pushViewController(controller, true);
    }

    /// <summary>Opens the location settings for location and the app's permission settings for everything else.</summary>
    void openSystemSettings(PermissionType type)
    {
        ApplicationDaltalia.openAppSettings(type == PermissionType.location
                                             ? AppSettingsTarget.location
                                             : AppSettingsTarget.app);
    }

    /// <summary>Opens a connected connector's detail screen. `accounts` holds the provider's accounts to show with it.</summary>
    void openDetail(ConnectorCatalogItem item, List<ConnectorCatalogItem> accounts = null, ConnectorSurface? surface = null)
    {
        var detail = new ConnectorDetailViewController(item, accounts, surface);
        detail.onChanged = refresh;
        vc?.navigationController?.pushViewController(detail, true);
    }

    /// <summary>After a manual MCP server is added, the add screen is replaced with the new server's detail screen. The list underneath is refreshed.</summary>
    void finishAdding(ConnectorCatalogItem item)
    {
        this.refresh();
        var nav = vc?.navigationController;
        if (nav is null) return;
        var detail = new ConnectorDetailViewController(item);
        detail.onChanged = this.refresh;
        // Every add screen is dropped from the stack and the detail screen put in its place, so
        // Back returns to the list and not to the add form.
        var controllers = nav.viewControllers.Where(controller => controller is not AddMcpViewController).ToList();
        controllers.Add(detail);
        nav.setViewControllers(controllers, true);
    }

    void connect(ConnectorCatalogItem item, ConnectorSurface? surface, DesktopCallApp? forCalls = null)
    {
        // A second tap while the sign-in browser is still open cancels that browser. The flag
        // stays set, so the line below still drops the new tap, and the cancelled authorization's
        // callback clears the flag through finishConnect.
        if (connecting && authorization.isWaitingOnBrowser) authorization.cancelBrowser();
        if (connecting) return;
        // Only one connect runs at a time. Every path below must end in finishConnect, or in
        // runAuthorization's early return, so that this flag is cleared again.
        connecting = true;
        connectingSurface = surface;
        connectingForCalls = forCalls;
        // Linking for a calls app needs an account that is already connected on this computer and a bridge. Without them, the user is told to link it first.
        if (item.linksAnywhere == true && forCalls is not null && vc is not null)
        {
            if (DesktopMessaging.shared.isBridge && item.connection is { isOnComputer: true, status: ConnectorStatus.connected })
            {
                authorization.startDesktop(item.provider, null, vc, (connection, error) =>
                {
                    if (connection is not null) finishConnect(item.replacing(connection), previous: item.connection);
                    else finishConnect(error: error is null || ConnectorAuthorizationController.AuthorizationError.isCancelled(error) ? null : error.Message);
                });
                return;
            }
            // The flag is cleared before the alert, so another tap can start linking again.
            finishConnect();
            callsNeedMessages();
            return;
        }
        // Providers that link anywhere use their own link screen.
        if (item.linksAnywhere == true && vc is not null)
        {
            vc.navigationController?.pushViewController(
                linkViewController(item, connection => finishConnect(item.replacing(connection), previous: item.connection), () => finishConnect()),
                true);
            return;
        }
        switch (item.connection?.status)
        {
            case ConnectorStatus.suspended: resumeExisting(item);
                break;
            case ConnectorStatus.pending: case ConnectorStatus.reauthorizationRequired: case ConnectorStatus.disconnected: case ConnectorStatus.error: startExisting(item);
                break;
            default: startNew(item);
                break;
        }
    }

    public static AEViewController linkViewController(ConnectorCatalogItem item, Action<ConnectorConnection> onLinked, Action onCancel = null)
    {
        // Any provider other than Telegram gets the WhatsApp link screen.
        return item.provider == ConnectorProvider.telegram
                   ? new TelegramLinkViewController { onLinked = onLinked, onCancel = onCancel }
                   : new WhatsAppLinkViewController(item.connection?.desktopAccountId) { onLinked = onLinked, onCancel = onCancel };
    }

    /// <summary>This is set while a provider is being connected from a calls app's tools. A successful link then returns to that app's tools.</summary>
    DesktopCallApp? connectingForCalls;

    void startNew(ConnectorCatalogItem item)
    {
        ConnectorAPI.connect(item.provider, result => runAuthorization(result, item, true), reason => finishConnect(error: reason));
    }

    void startExisting(ConnectorCatalogItem item)
    {
        var connection = item.connection;
        // A row can be marked for reconnecting with no connection attached. It is then treated as
        // new.
        if (connection is null) { startNew(item); return; }
        ConnectorAPI.reconnect(connection.id, result => runAuthorization(result, item, false), reason => finishConnect(error: reason), connection.generation);
    }

    /// <summary>A suspended connection is resumed on the host without a new authorization.</summary>
    void resumeExisting(ConnectorCatalogItem item)
    {
        var connection = item.connection;
        if (connection is null) { finishConnect(); return; }
        // A reauthorization-required grant can't be brought back by resuming; the host says which one it is.
        ConnectorAPI.resume(connection.id, updated =>
        {
            var refreshed = item.replacing(updated);
            // If the host says the connection needs a new grant or has failed, resuming falls
            // through to a full reconnect with the updated connection.
            if (updated.status is ConnectorStatus.reauthorizationRequired or ConnectorStatus.error) startExisting(refreshed);
            else finishConnect(refreshed);
        }, reason => finishConnect(error: reason));
    }

    // Runs the provider's authorization. If a brand-new connection is cancelled, it is removed again.
    void runAuthorization(ConnectorStartResult result, ConnectorCatalogItem item, bool createdRow)
    {
        var ctrl = vc;
        // Without a screen to present on, only the flag is cleared. The surface and calls app stay
        // set until the next finishConnect.
        if (ctrl is null) { connecting = false; return; }
        authorization.start(result, ctrl, false, (connection, error) =>
        {
            if (connection is not null) finishConnect(item.replacing(connection));
            else
            {
                var cancelled = ConnectorAuthorizationController.AuthorizationError.isCancelled(error);
                if (cancelled && createdRow)
                {
                    // An abandoned brand-new connector shouldn't remain as a dead row.
                    ConnectorAPI.disconnect(result.connection.id, _ => refresh(), _ => refresh());
                }
                else if (cancelled) refresh();
                // A cancel shows no error. A missing error object also ends up with no message.
                finishConnect(error: cancelled ? null : error?.Message);
            }
        });
    }

    /// <summary>Tells the user that WhatsApp must be linked on the computer before calls can use it.</summary>
    void callsNeedMessages()
    {
        if (vc is null) return;
        new Alert(null,
                  "WhatsApp calls go through the WhatsApp account linked in Daltalia on your computer. Link WhatsApp first.".localized,
                  Alert.Style.actionSheet)
            .addAction("OK".localized, default)
            .present(vc);
    }

    /// <summary>Ends a connect that is in progress. It shows any error and applies the link defaults after a successful link. The list is always refreshed.</summary>
    void finishConnect(ConnectorCatalogItem success = null, string error = null, ConnectorConnection previous = null)
    {
        // Surface and calls app are read before they are cleared, because the completion below
        // needs them after a new connect may already have started.
        connecting = false;
        var surface = connectingSurface;
        var forCalls = connectingForCalls;
        connectingSurface = null;
        connectingForCalls = null;
        if (error is not null) vc?.showError(error);
        if (success is { isConnected: true })
        {
            // The completion runs after the host replies, so it refreshes again. The refresh at
            // the end of this method may run before the permission update lands.
            applyLinkDefaults(success, forCalls, previous, linked =>
            {
                refresh();
                // Calls-app link: back to that app's tools.
                if (forCalls is { } app) { pushDesktopCalls(app); return; }
                // Otherwise open the detail screen together with the provider's other connected accounts.
                var duplicate = catalog.Where(candidate => candidate.provider == linked.provider
                                                           && candidate.connection is not null
                                                           && candidate.connection.id != linked.connection?.id).ToList();
                openDetail(linked, [..duplicate, linked], surface);
            });
        }
        refresh();
    }

    /// <summary>Keeps the catalog the host sent and reloads the list.</summary>
    void apply(List<ConnectorCatalogItem> items)
    {
        catalog = items;
        vc?.load(catalog);
    }
}

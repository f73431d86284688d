/*
 * Wraps three connector wrappers so every asynchronous result is checked against the owner string
 * taken when the request began; results for a different owner are dropped. It also keeps an
 * in-memory catalogue cache current. catalog loads the list and the remembered device apps.
 * Mutation callbacks go through remembering, rememberingLink or rememberingTelegram, which patch
 * the cached row through remember and bump catalogRevision. That counter lets a catalogue read
 * that raced a mutation discard its result and reissue itself. Pass-through actions such as
 * connect and reconnect go straight to the wrapper with no owner check or cache update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// Public landing point for connector actions (connect, repair, permissions,
/// disconnect). Web views and the connectors UI talk to this, never to the
/// wrapper directly, so the bridge has one place to validate input and shape
/// the callback payloads.
public static class ConnectorAPI
{
  /// <summary>
  /// The owner that deviceApps was recorded under; every read compares it with the current owner,
  /// so another account's apps are ignored.
  /// </summary>
  private static string deviceAppsOwner = "";
  private static HashSet<PermissionType> deviceApps = new();

  /// Remembered from the authenticated catalogue on each load; it needs no
  /// network.
  public static void rememberDeviceApps(List<string> apps)
  {
    // Stamps the owner at call time, so apps must be remembered while the account that fetched
    // them is still current; catalog calls this only after its owner check. Names that
    // PermissionTypeDaltalia.from does not map are dropped by OfType.
    deviceAppsOwner = owner;
    deviceApps = apps.Select(PermissionTypeDaltalia.from).OfType<PermissionType>().ToHashSet();
  }

  /// <summary>
  /// Union of the remembered catalogue apps (only for the current owner) and every PermissionType
  /// whose effective access is not never. For read/write types that means read or write access; for
  /// the rest it means the single access level. A new set is built on each read.
  /// </summary>
  public static HashSet<PermissionType> connectedDeviceApps =>
    (deviceAppsOwner == owner ? new HashSet<PermissionType>(deviceApps) : new HashSet<PermissionType>())
      .Concat(Enum.GetValues<PermissionType>().Where(app =>
        (app.hasReadWrite
           ? app.effectiveReadAccess != AccessLevel.never || app.effectiveWriteAccess != AccessLevel.never
           : app.effectiveAccessLevel != AccessLevel.never))).ToHashSet();

  /// <summary>
  /// True when any device app qualifies or any cached catalogue row is connected. With no cache for
  /// this owner, it depends on device apps alone.
  /// </summary>
  public static bool hasConnectedApp => connectedDeviceApps.Count > 0 ||
    (cachedCatalog?.Any(item => item.isConnected) ?? false);

  /// The signed-in user is part of the identity, not just the cache key: a
  /// second account in the same process must never see the first one's
  /// catalogue, grants, or in-flight callbacks.
  private static string owner => $"{Observers.generation}|{Observers.userDefaults.userId ?? ""}|{Config.accountServiceURLString}";

  /// <summary>
  /// Rows from the last catalogue load, valid only while catalogOwner matches owner.
  /// </summary>
  private static List<ConnectorCatalogItem>? catalogItems;
  private static string catalogOwner = "";
  /// <summary>
  /// Incremented by every cache mutation and by connectMcp; catalog compares it before and after
  /// its request to detect a concurrent change.
  /// </summary>
  private static int catalogRevision;

  /// The catalogue as last loaded, available synchronously for UI that is
  /// about to be built (RowList caches never call the data source, so their
  /// first layout needs the data already in hand).
  public static List<ConnectorCatalogItem>? cachedCatalog =>
    catalogOwner == owner ? catalogItems : null;

  /// Lifecycles replace the row's actor; only changes that alter the row's
  /// identity drop or add a connected row, avoiding a RowList collection change
  /// for routine grant, request, suspend, and resume updates.
  private static void remember(ConnectorConnection? connection, string id)
  {
    // The revision is bumped even when there is no cache for this owner, so an in-flight catalogue
    // read still reissues itself.
    catalogRevision++;
    if (cachedCatalog is not { } current) return;
    // Rows carrying this connection id are replaced with the new actor, or removed when the
    // connection is null or disconnected; all other rows are kept as they are.
    catalogItems = current
      .Select(item => item.connection?.id == id ? (connection == null || connection.status == ConnectorStatus.disconnected ? null : item.replacing(connection)) : item)
      .OfType<ConnectorCatalogItem>().ToList();
    // A row is added only for a live connection whose id was not already in the list, that is, a
    // newly created connection.
    if (connection == null || connection.status == ConnectorStatus.disconnected || current.Any(item => item.connection?.id == id)) return;
    // The first row of the same provider, taken from the list before this update, is the template;
    // with none, the new connection stays hidden until the next load. Example: rows [Gmail with no
    // connection, Slack] and a new Gmail connection c1 become [Slack, Gmail(c1)]. The placeholder
    // is removed and the new row is appended at the end, while already connected rows of that
    // provider stay.
    var anchor = current.FirstOrDefault(item => item.provider == connection.provider);
    if (anchor == null) return;
    catalogItems!.RemoveAll(item => item.provider == connection.provider && item.connection == null);
    catalogItems!.Add(anchor.replacing(connection));
  }

  private static Action<ConnectorConnection> remembering(Action<ConnectorConnection> success)
  {
    // Captured before the request starts. If the generation, user or service URL changes before
    // the callback, the result is ignored so it cannot touch the new owner's cache or UI.
    var requestOwner = owner;
    return connection =>
    {
      if (requestOwner != owner) return;
      remember(connection, connection.id);
      success(connection);
    };
  }

  public static void catalog(Action<List<ConnectorCatalogItem>> success, Action<string> failure)
  {
    var requestOwner = owner;
    // Revision at request time; any remember or connectMcp call before the response arrives
    // changes it.
    var revision = catalogRevision;
    wrapper.catalog((items, apps) =>
    {
      if (requestOwner != owner) return;
      // A mutation succeeded while this read was already returning. Its
      // authoritative grants are reflected in the next read; returning the
      // older response would make its permission handler's revert erase the save.
      if (revision != catalogRevision) { catalog(success, failure); return; }
      // Owner, items and device apps are set together, and only for a response that passed both
      // checks.
      catalogOwner = requestOwner;
      catalogItems = items;
      rememberDeviceApps(apps);
      success(items);
    }, reason =>
    {
      if (requestOwner != owner) return;
      failure(reason);
    });
  }

  public static void probeMcp(string url, Action<McpProbe> success, Action<string> failure)
  {
    // Both callbacks are guarded by the owner check; a probe changes no cached state.
    var requestOwner = owner;
    wrapper.probeMcp(url, probe =>
    {
      if (requestOwner != owner) return;
      success(probe);
    }, reason =>
    {
      if (requestOwner != owner) return;
      failure(reason);
    });
  }
  public static void connectMcp(string name, string url, string apiKey, string? clientId, string? clientSecret, Action<ConnectorCatalogItem, ConnectorStartResult> success, Action<string> failure)
  {
    var requestOwner = owner;
    wrapper.connectMcp(name, url, apiKey, clientId, clientSecret, (item, start) =>
    {
      if (requestOwner != owner) return;
      // The new item is not merged into the cache; bumping the revision only makes an in-flight
      // catalogue read reissue itself.
      catalogRevision++;
      success(item, start);
    }, reason =>
    {
      if (requestOwner != owner) return;
      failure(reason);
    });
  }
  /// <summary>
  /// connect, reconnect and requestWriteAccess forward straight to the wrapper, with no owner check
  /// and no cache update on their results.
  /// </summary>
  public static void connect(ConnectorProvider provider, Action<ConnectorStartResult> success, Action<string> failure) =>
    wrapper.connect(provider, success, failure);
  public static void reconnect(string id, Action<ConnectorStartResult> success, Action<string> failure,
                               string? expectedGeneration = null) => wrapper.reconnect(id, success, failure, expectedGeneration);
  public static void requestWriteAccess(string id, Action<ConnectorStartResult> success, Action<string> failure,
                                        string? expectedGeneration = null) =>
    wrapper.requestWriteAccess(id, success, failure, expectedGeneration);
  /// <summary>
  /// Status reads also patch the cache, since the returned connection replaces the row with the
  /// same id.
  /// </summary>
  public static void status(string id, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.status(id, remembering(success), failure);
  public static void linkWhatsApp(string phone, Action<WhatsAppLinkStatus> success, Action<string> failure) =>
    whatsAppWrapper.link(phone, rememberingLink(success), failure);
  public static void whatsAppLinkStatus(Action<WhatsAppLinkStatus> success, Action<string> failure) =>
    whatsAppWrapper.status(rememberingLink(success), failure);
  public static void linkTelegram(string phone, Action<TelegramLinkStatus> success, Action<string> failure) =>
    telegramWrapper.link(phone, rememberingTelegram(success), failure);
  public static void telegramCode(string code, Action<TelegramLinkStatus> success, Action<string> failure) =>
    telegramWrapper.code(code, rememberingTelegram(success), failure);
  public static void resendTelegramCode(Action<TelegramLinkStatus> success, Action<string> failure) =>
    telegramWrapper.resend(rememberingTelegram(success), failure);
  public static void telegramPassword(string password, Action<TelegramLinkStatus> success, Action<string> failure) =>
    telegramWrapper.password(password, rememberingTelegram(success), failure);

  /// <summary>
  /// Only a linked status that carries a connection updates the cache; other statuses still reach
  /// success but leave the cache untouched.
  /// </summary>
  private static Action<TelegramLinkStatus> rememberingTelegram(Action<TelegramLinkStatus> success)
  {
    var requestOwner = owner;
    return status =>
    {
      if (requestOwner != owner) return;
      if (status.isLinked && status.connection != null) remember(status.connection, status.connection.id);
      success(status);
    };
  }

  /// <summary>
  /// Applies the same owner check and cache rule as rememberingTelegram, for WhatsApp link
  /// statuses.
  /// </summary>
  private static Action<WhatsAppLinkStatus> rememberingLink(Action<WhatsAppLinkStatus> success)
  {
    var requestOwner = owner;
    return status =>
    {
      if (requestOwner != owner) return;
      if (status.isLinked && status.connection != null) remember(status.connection, status.connection.id);
      success(status);
    };
  }

  public static void updatePermissions(string id, ConnectorPermission reads, ConnectorPermission writes, Action<ConnectorConnection> success, Action<string> failure,
                                       string? expectedGeneration = null) =>
    wrapper.updatePermissions(id, reads, writes, remembering(success), failure, expectedGeneration);
  public static void suspend(string id, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.suspend(id, remembering(success), failure);
  public static void resume(string id, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.resume(id, remembering(success), failure);
  public static void disconnect(string id, Action<ConnectorConnection> success, Action<string> failure,
                                string? expectedGeneration = null)
  {
    // Unlike remembering, this patches the cache by the id that was requested rather than
    // connection.id, and it forwards failure without an owner check.
    var requestOwner = owner;
    wrapper.disconnect(id, connection =>
    {
      if (requestOwner != owner) return;
      remember(connection, id);
      success(connection);
    }, failure, expectedGeneration);
  }
  public static void submitAPIKey(ConnectorAuthorization authorization, string apiKey, ConnectorGranolaKeyScope scope, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.submitAPIKey(authorization, apiKey, scope, remembering(success), failure);

  /// <summary>
  /// Bootstrap data goes straight to success with no owner check or cache update.
  /// </summary>
  public static void authorizationBootstrap(ConnectorAuthorization authorization, Action<Dictionary<string, object?>> success, Action<string> failure) =>
    wrapper.authorizationBootstrap(authorization, success, failure);

  public static void completePlaid(ConnectorAuthorization authorization, string publicToken, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.completePlaid(authorization, publicToken, remembering(success), failure);

  /// Reauthentication has no new Link token.
  public static void completePlaidUpdate(ConnectorAuthorization authorization, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.completePlaidUpdate(authorization, remembering(success), failure);

  public static void completeOAuth(ConnectorAuthorization authorization, string completionNonce, Action<ConnectorConnection> success, Action<string> failure) =>
    wrapper.completeOAuth(authorization, completionNonce, remembering(success), failure);

  /// <summary>
  /// One wrapper instance of each kind is shared by every call made through this class.
  /// </summary>
  private static readonly ConnectorWrapper wrapper = new();
  private static readonly WhatsAppLinkWrapper whatsAppWrapper = new();
  private static readonly TelegramLinkWrapper telegramWrapper = new();
}

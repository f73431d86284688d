/*
 * Makes this process the one per-machine bridge that keeps a signed-in user's desktop WhatsApp
 * connectors alive. It claims an exclusive lock file, loads the user's saved connections, and then
 * runs a restore loop and a poll loop every five seconds, plus one twenty-second heartbeat loop
 * per connection. Each heartbeat reads the WhatsApp page state into per-session health, lets the
 * pure upkeep policy choose a restart, a reload or a phone link code, and reports the state and
 * any link code to the server. A successful heartbeat marks its connection awake, and any awake
 * connection holds the sleep inhibitor. Call commands must pass checks on the stored connection,
 * the expiry, the server's write grant and a create-once receipt file before WhatsAppCalls dials.
 * Async steps capture the owner and give up if the signed-in user changed, and stop() clears all
 * per-user state but keeps the bridge lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acheron;
using static Acheron.Wrapper;
namespace IxvoTia {
public partial class DesktopMessaging {
 /// <summary>
 /// Inserted into the user-facing failure messages that execute returns.
 /// </summary>
 const string computer = "Linux computer";
 /// <summary>
 /// The user id whose connections are loaded, or empty for none. Async work captures it as
 /// `expected` and drops its result when the two differ.
 /// </summary>
 string owner = "";
 /// <summary>
 /// Non-null while the restore and poll loops run, so start launches them only once per owner.
 /// </summary>
 CancellationTokenSource loop;
 /// <summary>
 /// Persisted under key by save and reloaded by start when empty.
 /// </summary>
 List<DesktopMessagingConnection> connections = new();
 /// <summary>
 /// One WhatsApp host per session id, created lazily by whatsAppHost and stopped by stop, forget or
 /// a subscription loss.
 /// </summary>
 readonly Dictionary<string, WhatsAppWebHost> webs = new();
 // The last state each WhatsApp page reported, by session.
 readonly Dictionary<string, string> whatsAppStates = new();
 /// <summary>
 /// Cancellation source of each connection's heartbeat loop, keyed by connection id.
 /// maintainHeartbeats keeps the keys equal to the current connection ids.
 /// </summary>
 readonly Dictionary<string, CancellationTokenSource> heartbeats = new();
 /// <summary>
 /// Throttles restoreConnections to once per 30 seconds. distantPast lets the next call run at
 /// once.
 /// </summary>
 Date lastConnectionRestore = Date.distantPast;
 /// <summary>
 /// Ids whose last heartbeat succeeded, or whose polled status was connected on this device. Any
 /// entry keeps the sleep inhibitor on.
 /// </summary>
 readonly HashSet<string> awakeConnections = new();
 /// <summary>
 /// The last value passed to the inhibitor, so updateSleepPrevention acts only on a change.
 /// </summary>
 bool keepingAwake;
 readonly SleepInhibitor inhibitor = new("Keeping WhatsApp calls connected");
 // One Daltalia process carries the bridge. The lock survives stop().
 System.IO.FileStream bridgeLock;
 /// <summary>
 /// Only the system-required bit is read, by the local SetThreadExecutionState below.
 /// </summary>
 const uint executionContinuous = 0x80000000, executionSystemRequired = 0x1;
 public static readonly DesktopMessaging shared = new();
 /// <summary>
 /// Per-service, per-user defaults key. With owner "u1" it is "desktopMessaging.&lt;service
 /// URL&gt;.u1".
 /// </summary>
 string key => "desktopMessaging."+Config.accountServiceURLString+"."+owner;
 
 /// <summary>
 /// Every read tries to claim the lock; once the lock is held this stays true for the life of the
 /// process.
 /// </summary>
 public bool isBridge {
 get => claimBridge();
 }
 /// <summary>
 /// Opens bridge.lock with FileShare.None, so a second process opening the same file fails and gets
 /// false here. A failure is not remembered, so every later check retries and logs again.
 /// </summary>
 bool claimBridge() {
 if(bridgeLock != null)
 return true;
 // DoNotVerify returns the path even when the folder is missing; CreateDirectory below creates it.
 string directory = System.IO.Path.Combine(Environment.GetFolderPath(
 Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
 "Daltalia", "DesktopMessaging");
 try {
 System.IO.Directory.CreateDirectory(directory);
 bridgeLock = new(
 System.IO.Path.Combine(directory, "bridge.lock"),
 System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite,
 System.IO.FileShare.None);
 return true;
 } catch {
 Log.print("DesktopMessaging: another Daltalia process on this PC is the messaging bridge; standing down");
 return false;
 }
 }
 /// <summary>
 /// Called from most public entry points. Repeated calls reload connections only when the list is
 /// empty and start the loops only once.
 /// </summary>
 public void start() {
 if(!isBridge) return;
 var who = Observers.user.userId;
 if(who.Length == 0) return;
 // A different signed-in user first tears down the previous owner's hosts, loops and connections.
 if(owner != who) { stop(); owner = who; }
 if(connections.Count == 0) {
 var saved = UserDefaults.standard.@string(key);
 // Loads only into an empty list, so connections added in memory are not replaced by an older
 // saved copy.
 if(saved != null) connections = DesktopMessagingConnection.decode(saved);
 }
 if(loop != null) return;
 // Awake state is rebuilt from fresh heartbeats, so the inhibitor stays off until one succeeds.
 awakeConnections.Clear();
 updateSleepPrevention();
 // Both loops check this captured source, not the field, so a later start with a new source never
 // revives loops stopped earlier.
 var cancel = new CancellationTokenSource();
 loop = cancel;
 // maintainHeartbeats runs every five seconds. restoreConnections throttles itself to every 30
 // seconds.
 async void restoreLoop() {
 while(!cancel.IsCancellationRequested) {
 maintainHeartbeats();
 await restoreConnections();
 // Swallowing the cancellation lets the loop re-check its flag and exit.
 try { await Task.Delay(TimeSpan.FromSeconds(5), cancel.Token); } catch { }
 }
 }
 async void pollLoop() {
 while(!cancel.IsCancellationRequested) {
 await poll();
 try { await Task.Delay(TimeSpan.FromSeconds(5), cancel.Token); } catch { }
 }
 }
 restoreLoop();
 pollLoop();
 }
 /// <summary>
 /// Clears the awake set first, so the inhibitor is released before the loops and heartbeats are
 /// cancelled. Resetting lastConnectionRestore lets the next start restore at once.
 /// </summary>
 public void stop() {
 WhatsAppCalls.shared.stop();
 awakeConnections.Clear();
 updateSleepPrevention();
 loop?.Cancel(); loop = null;
 foreach(var heart in heartbeats.Values) heart.Cancel();
 heartbeats.Clear();
 lastConnectionRestore = Date.distantPast;
 foreach(var w in webs.Values) w.stop();
 webs.Clear();
 connections = new(); owner = "";
 whatsAppStates.Clear();
 whatsAppHealth.Clear();
 // The bridge lock is kept.
 }
 /// <summary>
 /// Example: awake goes from empty to {a}, so needed becomes true, differs from keepingAwake false,
 /// and the inhibitor is switched on. Setting the same value again does nothing.
 /// </summary>
 void updateSleepPrevention() {
 var needed = awakeConnections.Count > 0;
 if(needed == keepingAwake) return;
 keepingAwake = needed;
 _ = SetThreadExecutionState(
 needed ? executionContinuous | executionSystemRequired : executionContinuous);
 }
 /// <summary>
 /// Cancels the loops of connections that are gone, prunes their awake entries, and starts one loop
 /// for each new connection id.
 /// </summary>
 void maintainHeartbeats() {
 // Each connection has a private cancellation scope.
 var active = connections.Select(connection => connection.id).ToHashSet();
 foreach(var key in heartbeats.Keys.ToList()) {
 if(active.Contains(key)) continue;
 heartbeats[key].Cancel();
 heartbeats.Remove(key);
 }
 // Awake ids of connections removed since the last pass are dropped here.
 awakeConnections.IntersectWith(active);
 updateSleepPrevention();
 foreach(var id in active) {
 if(heartbeats.ContainsKey(id)) continue;
 // The captured owner lets each heartbeat skip its work once the user changes. The loop itself
 // runs until its source is cancelled.
 var expected = owner;
 var cancel = new CancellationTokenSource();
 heartbeats[id] = cancel;
 async void beat() {
 while(!cancel.IsCancellationRequested) {
 await heartbeat(id, expected, cancel.Token);
 try { await Task.Delay(TimeSpan.FromSeconds(20), cancel.Token); }
 catch { }
 }
 }
 beat();
 }
 }
 /// <summary>
 /// For a WhatsApp connection it reads the page state, runs the supervisor, and posts the heartbeat
 /// only once a state was read. Success marks the connection awake. A lost subscription clears the
 /// awake set and stops every host. Any other failure is swallowed and leaves the awake state as it
 /// was.
 /// </summary>
 async Task heartbeat(string id, string expected, CancellationToken cancel) {
 if(cancel.IsCancellationRequested || owner != expected) return;
 var connection = connections.FirstOrDefault(candidate => candidate.id == id);
 if(connection == null) return;
 try {
 if(connection.provider == whatsAppSessionId) {
 string reading = null;
 try {
 reading = await whatsAppState(connection.sessionId ?? "",
 connection.accountId);
 }
 catch { }
 // Runs even when the read failed, because whatsAppState then records loading, which the restart
 // policy can act on.
 await superviseWhatsApp(connection);
 // No heartbeat until WhatsApp answered with a state.
 if(reading == null)
 throw new Failure(Failure.Kind.whatsAppLoading);
 }
 // api checks the owner before and after the request.
 await api("heartbeat", heartbeatBody(connection), expected);
 // The settings window may stop the bridge while we await the server.
 // Never recreate the awake state after an account switch or deletion.
 if(cancel.IsCancellationRequested || owner != expected ||
    !connections.Any(candidate => candidate.id == id)) return;
 awakeConnections.Add(id);
 updateSleepPrevention();
 } catch(Failure error) when(error.kind == Failure.Kind.subscriptionInactive) {
 if(cancel.IsCancellationRequested || owner != expected) return;
 awakeConnections.Clear();
 updateSleepPrevention();
 foreach(var w in webs.Values) w.stop();
 webs.Clear();
 } catch {
 }
 }
 /// <summary>
 /// Fetches the catalogue, adopts connected WhatsApp rows that are assigned to this device and
 /// carry a generation and an account id, then forgets stored connections that are missing,
 /// disconnected or assigned to another device, and refreshes generations.
 /// </summary>
 async Task restoreConnections() {
 if(owner != Observers.user.userId || owner.Length == 0 ||
   Date.now.timeIntervalSince(lastConnectionRestore) < 30) return;
 // Set before the await, so overlapping calls inside the 30 seconds return early.
 lastConnectionRestore = Date.now;
 var expected = owner;
 // Fail closed whenever this PC lacks the Cloud-owned catalogue.
 List<ConnectorCatalogItem> items;
 // A catalogue failure returns before any stored connection is touched.
 try { items = await catalog(); } catch { return; }
 if(owner != expected) return;
 foreach(var item in items) {
 var current = item.connection;
 if(current == null || current.provider != ConnectorProvider.whatsapp ||
    current.status != ConnectorStatus.connected || current.desktopDeviceId != DaltaliaAPI.deviceId) continue;
 var generation = current.generation;
 // Rows without a generation are skipped. Rows already stored are handled by the reconciliation
 // below.
 if(generation == null || connections.Any(stored => stored.id == current.id)) continue;
 // Adopted rows always use the stable WhatsApp session.
 if(!string.IsNullOrEmpty(current.desktopAccountId)) {
 connections.Add(new DesktopMessagingConnection(
 current.id, current.provider.rawValue, generation,
 current.desktopAccountId, whatsAppSessionId));
 save();
 }
 }
 // Remove exactly the connections that disappeared from the catalogue or no
 // longer belong to this device.
 var catalogConnections = new Dictionary<string, ConnectorConnection>();
 // TryAdd keeps the first row when an id repeats.
 foreach(var item in items)
 if(item.connection != null) catalogConnections.TryAdd(item.connection.id, item.connection);
 foreach(var stored in connections.ToList()) {
 // With an empty catalogue every stored connection is kept.
 if(items.Count == 0) break; // never turn an empty catalogue into revocations
 if(!catalogConnections.TryGetValue(stored.id, out var current) ||
    current.status == ConnectorStatus.disconnected ||
    current.desktopDeviceId != DaltaliaAPI.deviceId) {
 forget(stored);
 continue;
 }
 // Keep the Cloud-owned generation current.
 if(current.generation is { } generation && generation != stored.generation) {
 stored.generation = generation;
 save();
 }
 }
 // Applies the forgets above to the inhibitor and to the heartbeat loops.
 updateSleepPrevention();
 maintainHeartbeats();
 }
 // Forgetting a connection also stops its host, so no webview keeps running
 // without a connector.
 void forget(DesktopMessagingConnection stored) {
 connections.RemoveAll(connection => connection.id == stored.id);
 awakeConnections.Remove(stored.id);
 if(stored.provider == whatsAppSessionId &&
   webs.Remove(stored.sessionId ?? "", out var host)) host.stop();
 save();
 }
 /// <summary>
 /// Nothing is written while no owner is set.
 /// </summary>
 void save() { if(owner.Length > 0) UserDefaults.standard.@set(DesktopMessagingConnection.encode(connections), key); }
 /// <summary>
 /// Serves both as the WhatsApp provider value that connections are compared with and as the
 /// default session id.
 /// </summary>
 const string whatsAppSessionId = "whatsapp";
 // The stored session of a connection, or the stable WhatsApp session.
 public string sessionId(string connectorId) {
 start();
 if(connectorId is { } id) {
 var stored = connections.FirstOrDefault(connection => connection.id == id)?.sessionId;
 if(stored is {Length: > 0}) return stored;
 }
 return whatsAppSessionId;
 }
 // A host is created lazily, keyed on the signed-in user and the session, so
 // sign-out or an account switch drops the warm session.
 public WhatsAppWebHost whatsAppHost(string sessionId) {
 start();
 if(owner.Length == 0) return null;
 if(webs.TryGetValue(sessionId, out var existing)) return existing;
 var host = WhatsAppWebHost.create(System.IO.Path.Combine(Environment.GetFolderPath(
 Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
 "Daltalia", "DesktopMessaging", digest(Config.accountServiceURLString+owner+sessionId).Substring(0, 32),
 whatsAppSessionId));
 if(host == null) {
 Log.print("DesktopMessaging: WhatsApp host could not load its scripts");
 return null;
 }
 // Passes the session id along, so WhatsAppCalls knows which page a message came from.
 host.onMessage = message => WhatsAppCalls.shared.whatsAppMessage(message, sessionId);
 // A page restart records loading, which resets `since` and so restarts the upkeep timers.
 host.onRestart = () => {
 whatsAppStates[sessionId] = "whatsapp_loading";
 observeWhatsApp(sessionId, "whatsapp_loading");
 };
 webs[sessionId] = host;
 return host;
 }
 public bool ownsConnection(string connectorId) {
 return isBridge && connections.Any(connection => connection.id == connectorId);
 }
 // This process is the bridge for an enabled desktop connector: return the
 // user-facing reason it cannot carry messages, or null when it can.
 public string desktopStatusLabel(string connectorId) {
 return whatsAppStatusLabel(connectorId);
 }
 /// <summary>
 /// Returns null for a ready page, for a non-bridge process and for non-WhatsApp connections. No
 /// recorded state means no reading yet (Connecting), and any state not listed maps to the
 /// reconnect label.
 /// </summary>
 public string whatsAppStatusLabel(string connectorId) {
 if(!isBridge) return null;
 var connection = connections.FirstOrDefault(connection => connection.id == connectorId);
 if(connection == null || connection.provider != whatsAppSessionId) return null;
 var state = whatsAppStates.GetValueOrDefault(connection.sessionId ?? "");
 return state switch {
 "ready" => null,
 "whatsapp_loading" or null => "Connecting…".localized,
 "whatsapp_offline" => DesktopIssue.whatsappOffline.listLabel,
 _ => DesktopIssue.whatsappReconnect.listLabel,
 };
 }
 /// <summary>
 /// Any failure, including a missing host, counts as not linked.
 /// </summary>
 public async Task<bool> isWhatsAppLinked(string sessionId) {
 try { return await whatsAppState(sessionId) == "ready"; }
 catch { return false; }
 }
 /// <summary>
 /// Runs the page's status script. A missing global or a non-string answer counts as loading. A
 /// missing host throws unavailable without recording anything. Any failure inside the call records
 /// loading and throws whatsAppLoading.
 /// </summary>
 async Task<string> whatsAppState(string sessionId, string accountId = null) {
 var host = whatsAppHost(sessionId);
 if(host == null) throw new Failure(Failure.Kind.unavailable);
 try {
 var state = await host.call(
 "return globalThis.DaltaliaWhatsApp?.status(accountId) ?? 'whatsapp_loading'",
 new Dictionary<string, object> {["accountId"] = accountId ?? ""}) as string
 ?? "whatsapp_loading";
 // Compared before the overwrite below, so logging and notification happen only on a change.
 if(whatsAppStates.GetValueOrDefault(sessionId) != state) {
 Log.print("DesktopMessaging: WhatsApp state "+state);
 // Observers track the live state, not the launch snapshot.
 NotificationCenter.post(ConnectorNotifications.desktopMessagingStatusDidChange,
 null);
 }
 whatsAppStates[sessionId] = state;
 observeWhatsApp(sessionId, state);
 return state;
 } catch {
 whatsAppStates[sessionId] = "whatsapp_loading";
 observeWhatsApp(sessionId, "whatsapp_loading");
 throw new Failure(Failure.Kind.whatsAppLoading);
 }
 }
 // --- WhatsApp self-upkeep ------------------------------------------------
 // While this process owns the connection it restarts a stuck page, reloads
 // once after a logout, and then pushes a WhatsApp link code to the phone.
 void observeWhatsApp(string sessionId, string state) {
 // This records only already-observed states. It never swaps the webview.
 var current = whatsAppHealth.GetValueOrDefault(sessionId) ?? new WhatsAppHealth();
 // The ContainsKey check stores the first observation even when it matches the default state.
 if(current.state == state && whatsAppHealth.ContainsKey(sessionId)) return;
 current = current with {state = state, since = Date.now};
 if(state == "ready")
 current = current with {everReady = true, restarts = 0,
 reloadedForLogout = false, linkCode = null, linkWindowEndsAt = Date.distantPast};
 whatsAppHealth[sessionId] = current;
 }
 // Pure supervisor policy, consulted on every heartbeat. Loading and offline
 // pages are restarted with a geometric backoff; a logout gets one reload,
 // then a phone link code within a bounded window.
 public static WhatsAppUpkeep upkeep(WhatsAppHealth health, Date now, bool onCall,
 bool linking, bool canLinkByPhone) {
 if(onCall || linking) return WhatsAppUpkeep.none;
 double backoff = Math.Min(stuckLimit * Math.Pow(2, health.restarts), maximumRestartBackoff);
 bool sinceLastRestart = now.timeIntervalSince(health.lastRestart) >= backoff;
 switch(health.state) {
 case "whatsapp_loading":
 case "whatsapp_offline":
 // Example: never ready and loading for 200 seconds, so the window is 300 and nothing happens yet.
 double window = health.everReady || health.state == "whatsapp_offline" ?
 stuckLimit : firstLoadLimit;
 return now.timeIntervalSince(health.since) >= window && sinceLastRestart ?
 WhatsAppUpkeep.restart : WhatsAppUpkeep.none;
 case "whatsapp_reconnect_required":
 case "whatsapp_account_changed":
 // Both logout states get one reload before anything else.
 if(!health.reloadedForLogout) return WhatsAppUpkeep.reloadForLogout;
 // A code is offered only for a confirmed reconnect_required with a parsable phone, while the link
 // window is open or not yet started. account_changed never gets a code.
 if(!health.confirmedLogout || health.state != "whatsapp_reconnect_required" ||
 !canLinkByPhone ||
 (!(now < health.linkWindowEndsAt) && !(health.linkWindowEndsAt == Date.distantPast)))
 return WhatsAppUpkeep.none;
 // A live code is kept, never recompiled on every read.
 return health.linkCode == null || now >= health.linkCodeExpiresAt ?
 WhatsAppUpkeep.linkCode(now.timeIntervalSince(health.lastLinkPush) >= linkPushInterval) :
 WhatsAppUpkeep.none;
 default:
 return WhatsAppUpkeep.none;
 }
 }
 // Acts only on the retained host of the session; never creates a second one.
 async Task superviseWhatsApp(DesktopMessagingConnection connection) {
 var sessionId = connection.sessionId ?? "";
 if(!(webs.TryGetValue(sessionId, out var host)) ||
    !(whatsAppHealth.GetValueOrDefault(sessionId) is { } before)) return;
 var now = Date.now;
 var phone = linkPhone(connection.accountId);
 switch(upkeep(before, now, WhatsAppCalls.shared.hasCall, host.isShowingLinking,
 phone != null)) {
 // A logged-out page marks its one reload; any other page counts a restart toward the backoff.
 case WhatsAppUpkeep.Restart or WhatsAppUpkeep.ReloadForLogout:
 var after = before.isLoggedOut ?
 before with {reloadedForLogout = true} :
 before with {restarts = before.restarts + 1};
 // lastRestart = now keeps confirmedLogout false until a later state change moves `since` past it.
 whatsAppHealth[sessionId] = after with {lastRestart = now};
 Log.print($"DesktopMessaging: WhatsApp {after.state} since {after.since}; relaunching from the saved session");
 host.restart();
 break;
 case WhatsAppUpkeep.LinkCode code when phone != null:
 try {
 var outcome = await host.call(
 "return await globalThis.DaltaliaWhatsApp.linkCode(phone, push)",
 new Dictionary<string, object> {["phone"] = phone, ["push"] = code.push});
 // Health is read again after the await, and the code is stored only if the logout is still
 // confirmed and the page returned a string. The 1200-second window starts at the first stored
 // code.
 if(whatsAppHealth.GetValueOrDefault(sessionId) is {
 confirmedLogout: true} current && outcome is string value) {
 current = current with {linkCode = value,
 linkCodeExpiresAt = now + linkCodeLifetime};
 if(code.push) current = current with {lastLinkPush = now};
 if(current.linkWindowEndsAt == Date.distantPast)
 current = current with {linkWindowEndsAt = now + linkWindow};
 whatsAppHealth[sessionId] = current;
 }
 } catch(Exception error) {
 Log.print("DesktopMessaging: WhatsApp link code failed: "+error.Message);
 // Back off before another code is requested.
 if(whatsAppHealth.GetValueOrDefault(sessionId) is { } current)
 whatsAppHealth[sessionId] = current with {linkCode = null,
 linkCodeExpiresAt = now + linkCodeLifetime};
 }
 break;
 }
 }
 // Waits up to eight seconds for a loading page, then runs the request only
 // when WhatsApp is ready.
 async Task<Dictionary<string, object>> perform(string sessionId, Dictionary<string, object> arguments) {
 var expected = owner;
 var deadline = Date.now + 8;
 var state = "whatsapp_loading";
 while(true) {
 if(owner != expected || Observers.user.userId != expected) throw new Failure(Failure.Kind.unavailable);
 // The request's accountId is passed to the status script.
 try { state = await whatsAppState(sessionId, arguments.@string("accountId")); }
 catch { state = "whatsapp_loading"; }
 if(state != "whatsapp_loading" || Date.now >= deadline) break;
 await Task.Delay(250);
 }
 switch(state) {
 case "ready":
 break;
 case "whatsapp_reconnect_required":
 case "whatsapp_account_changed":
 // Without confirmed logout evidence the page still counts as loading.
 var health = whatsAppHealth.GetValueOrDefault(sessionId);
 // A logout without confirmation is reported as loading.
 if(health == null || !health.confirmedLogout)
 throw new Failure(Failure.Kind.whatsAppLoading);
 // Opens a new link window if the old one has ended.
 rearmWhatsAppLink(sessionId);
 throw new Failure(Failure.Kind.whatsAppReconnect);
 case "whatsapp_offline":
 throw new Failure(Failure.Kind.whatsAppOffline);
 default:
 throw new Failure(Failure.Kind.whatsAppLoading);
 }
 // Rechecked after the waiting. If the host was removed meanwhile, whatsAppHost creates it again.
 if(owner != expected || Observers.user.userId != expected ||
    whatsAppHost(sessionId) is not { } host) throw new Failure(Failure.Kind.unavailable);
 var outcome = await host.call(
 "return await globalThis.DaltaliaWhatsApp.execute(request)",
 new Dictionary<string, object> {["request"] = arguments}) as Dictionary<string, object>;
 // An answer that is not a dictionary counts as unavailable.
 if(outcome == null) throw new Failure(Failure.Kind.unavailable);
 return outcome;
 }
 // Runs a request in the WhatsApp page under the connection's account.
 public Task<Dictionary<string, object>> whatsAppCall(string sessionId, Dictionary<string, object> arguments) {
 var request = new Dictionary<string, object>(arguments);
 var accountId = connections.FirstOrDefault(connection =>
 connection.provider == whatsAppSessionId && connection.sessionId == sessionId)?.accountId;
 if(accountId != null) request["accountId"] = accountId;
 return perform(sessionId, request);
 }
 // The identity of an awake WhatsApp connection on this session, or null.
 public Dictionary<string, object> whatsAppCallIdentity(string sessionId) {
 if(!isBridge) return null;
 var connection = connections.FirstOrDefault(connection =>
 connection.provider == whatsAppSessionId && connection.sessionId == sessionId);
 if(connection == null || string.IsNullOrEmpty(connection.accountId) ||
    !awakeConnections.Contains(connection.id)) return null;
 return identity(connection);
 }
 /// <summary>
 /// Seconds. Stuck pages are restarted after 90 seconds once ever ready, or when offline, and after
 /// 300 seconds on a first load.
 /// </summary>
 public const double stuckLimit = 90, firstLoadLimit = 300;
 public const double maximumRestartBackoff = 900;
 /// <summary>
 /// Seconds. The push interval is longer than the window, so one link window holds at most one
 /// phone push.
 /// </summary>
 public const double linkCodeLifetime = 150, linkWindow = 1200;
 public const double linkPushInterval = 1800;
 /// <summary>
 /// Per-session health, updated through `with` copies and cleared by stop.
 /// </summary>
 readonly Dictionary<string, WhatsAppHealth> whatsAppHealth = new();
 // WhatsApp local-part, optional ":<device>" suffix, then either
 // "@c.us" or "@s.whatsapp.net" - both spell the same account.
 static readonly System.Text.RegularExpressions.Regex accountPhone = new(
 @"^([1-9][0-9]{6,14})(?::[0-9]+)?@(?:c\.us|s\.whatsapp\.net)$");
 // The phone number of a WhatsApp account id, or null.
 public static string linkPhone(string accountId) {
 if(accountId == null) return null;
 var match = accountPhone.Match(accountId);
 return match is {Success: true} ? match.Groups[1].Value : null;
 }
 // Once the link window has run out, a confirmed logout opens a fresh one.
 void rearmWhatsAppLink(string sessionId) {
 // Applies only once the window has ended. It clears the code, so upkeep starts a new window.
 if(whatsAppHealth.GetValueOrDefault(sessionId) is { } health &&
    health.confirmedLogout && Date.now >= health.linkWindowEndsAt)
 whatsAppHealth[sessionId] = health with {linkWindowEndsAt = Date.distantPast,
 linkCode = null};
 }
 /// <summary>
 /// Runs under the current owner, so a user change during the request throws unavailable.
 /// </summary>
 public async Task<Dictionary<string, object>> callAPI(string path, Dictionary<string, object> @params) {
 return await api("call/"+path, @params, owner);
 }
 // The host if one is already running; never starts one.
 public WhatsAppWebHost existingWhatsAppHost(string sessionId)
 => webs.GetValueOrDefault(sessionId);
 // Reserve the directive before the source calls. Two bridge processes would
 // otherwise both place one call; CreateNew makes the race lose cleanly.
 bool reserveSend(string directive, string owner) {
 var directory = System.IO.Path.Combine(
 Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
 "Daltalia", "DesktopMessaging", digest(Config.accountServiceURLString+owner),
 "sendReceipts");
 System.IO.Directory.CreateDirectory(directory);
 try {
 using var receipt = new System.IO.FileStream(System.IO.Path.Combine(directory, directive),
 System.IO.FileMode.CreateNew, System.IO.FileAccess.Write);
 receipt.Flush(true);
 return true;
 }
 catch(System.IO.IOException) { return false; }
 }
 // SHA-256, stable across restarts (String.GetHashCode is randomized).
 static string digest(string text) {
 return Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(text)));
 }
 /// <summary>
 /// Maps the system-required bit onto the inhibitor and always returns 0.
 /// </summary>
 uint SetThreadExecutionState(uint flags) {
 inhibitor.set((flags & executionSystemRequired) != 0);
 return 0;
 }
 // What this process has observed of one WhatsApp page.
 public sealed record WhatsAppHealth {
 public string state { get; init; } = "whatsapp_loading";
 public Date since { get; init; } = Date.now;
 public int restarts { get; init; }
 public Date lastRestart { get; init; } = Date.distantPast;
 // Whether one reload has already been tried for this logout.
 // Never persisted.
 public bool reloadedForLogout { get; init; }
 // The current phone link code and its lifetime; never persisted.
 public string linkCode { get; init; }
 public Date linkCodeExpiresAt { get; init; } = Date.distantPast;
 // End of the bounded linking window; distantPast until it starts.
 public Date linkWindowEndsAt { get; init; } = Date.distantPast;
 // The last time the phone was notified; notifications repeat only on a
 // slow cadence.
 public Date lastLinkPush { get; init; } = Date.distantPast;
 // Whether this process has ever observed READY.
 public bool everReady { get; init; }
 public bool isLoggedOut => state is "whatsapp_reconnect_required" or "whatsapp_account_changed";
 // A logout counts only after a reload was tried and the state was seen
 // again since.
 public bool confirmedLogout => isLoggedOut && reloadedForLogout && since > lastRestart;
 }
 // The supervisor's next step; `none` is the common case.
 public abstract record WhatsAppUpkeep {
 public sealed record None : WhatsAppUpkeep;
 public sealed record Restart : WhatsAppUpkeep;
 public sealed record ReloadForLogout : WhatsAppUpkeep;
 public sealed record LinkCode(bool push) : WhatsAppUpkeep;
 public static readonly WhatsAppUpkeep none = new None(),
 restart = new Restart(), reloadForLogout = new ReloadForLogout();
 public static WhatsAppUpkeep linkCode(bool push) => new LinkCode(push);
 }
 /// <summary>
 /// Posts to connectors/desktop/&lt;path&gt; and turns the callbacks into a task.
 /// "subscription_required" becomes subscriptionInactive and every other reason becomes
 /// unavailable. The owner is checked before and after, so a reply for a previous user is dropped.
 /// </summary>
 async Task<Dictionary<string, object>> api(string path, Dictionary<string, object> @params, string expected) {
 if(owner != expected || Observers.user.userId != expected) throw new Failure(Failure.Kind.unavailable);
 var reply = new TaskCompletionSource<Dictionary<string, object>>(
 TaskCreationOptions.RunContinuationsAsynchronously);
 new ConnectorWrapper().requestJSON("connectors/desktop/"+path,
 Method.post, @params, true, null,
 json => reply.TrySetResult(json),
 reason => reply.TrySetException(new Failure(
 reason == "subscription_required" ?
 Failure.Kind.subscriptionInactive : Failure.Kind.unavailable)));
 var result = await reply.Task;
 if(owner != expected || Observers.user.userId != expected) throw new Failure(Failure.Kind.unavailable);
 return result;
 }
 /// <summary>
 /// Any catalogue failure becomes unavailable.
 /// </summary>
 static Task<List<ConnectorCatalogItem>> catalog() {
 var reply = new TaskCompletionSource<List<ConnectorCatalogItem>>(
 TaskCreationOptions.RunContinuationsAsynchronously);
 new ConnectorWrapper().catalog((items, _) => reply.TrySetResult(items),
 _ => reply.TrySetException(new Failure(Failure.Kind.unavailable)));
 return reply.Task;
 }
 public sealed partial class Failure : Exception {
 public enum Kind { unavailable, subscriptionInactive, whatsAppLoading,
 whatsAppReconnect, whatsAppOffline }
 public readonly Kind kind;
 public Failure(Kind kind) : base(kind.ToString()) => this.kind = kind;
 }
 /// <summary>
 /// The server matches heartbeats and calls on connector, device and generation.
 /// </summary>
 static Dictionary<string, object> identity(DesktopMessagingConnection connection) => new() {
 ["connector_id"] = connection.id, ["device_id"] = DaltaliaAPI.deviceId, ["generation"] = connection.generation};
 /// <summary>
 /// A present issue is sent. A ready page sends an explicit null to clear an earlier one. Any other
 /// state omits the key. A link code is sent only while confirmed and unexpired.
 /// </summary>
 Dictionary<string, object> heartbeatBody(DesktopMessagingConnection connection) {
 var body = identity(connection);
 if(heartbeatIssue(connection) is { } issue) body["issue"] = issue;
 else if(whatsAppStates.GetValueOrDefault(connection.sessionId ?? "") == "ready")
 body["issue"] = null;
 // Publish a link code only for a confirmed logout.
 if(whatsAppHealth.GetValueOrDefault(connection.sessionId ?? "") is {
 confirmedLogout: true} evidence && evidence.linkCode is
 { } code && evidence.linkCodeExpiresAt > Date.now)
 body["link_code"] = new Dictionary<string, object> {
 ["code"] = code,
 ["expires_at"] = evidence.linkCodeExpiresAt.toISOFormattedString()};
 return body;
 }
 // A logout is reported only once confirmed; a loading page reports nothing.
 string heartbeatIssue(DesktopMessagingConnection connection) {
 switch(whatsAppStates.GetValueOrDefault(connection.sessionId ?? "")) {
 case "whatsapp_reconnect_required":
 case "whatsapp_account_changed":
 return whatsAppHealth.GetValueOrDefault(connection.sessionId ?? "")?.confirmedLogout ?? false ?
 "whatsapp_reconnect" : null;
 case "whatsapp_offline":
 return "whatsapp_offline";
 default: return null;
 }
 }
 // Prefer this device's connected row, then one that can be set up again.
 public async Task<ConnectorConnection> existingDesktopRow(ConnectorProvider provider) {
 var rows = (await catalog()).Select(item => item.connection).OfType<ConnectorConnection>()
 .Where(row => row.provider == provider &&
 (!row.isOnComputer || row.desktopDeviceId == DaltaliaAPI.deviceId)).ToList();
 var connected = rows.FirstOrDefault(row =>
 row.status == ConnectorStatus.connected && row.desktopDeviceId == DaltaliaAPI.deviceId);
 if(connected != null) return connected;
 return rows.FirstOrDefault(row => row.status is ConnectorStatus.pending or
 ConnectorStatus.reauthorizationRequired or ConnectorStatus.disconnected or ConnectorStatus.error);
 }
 /// <summary>
 /// Syncs device permissions, snapshots the page, which must be ready, then connects with the start
 /// URL's handoff. It stores the connection as awake and returns the row from the first heartbeat.
 /// </summary>
 public async Task<ConnectorConnection> authorize(ConnectorStartResult result, string sessionId) {
 Log.print("DesktopMessaging: syncing device before authorization");
 start();
 var expected = owner;
 var synced = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
 new ConnectorWrapper().requestJSON("syncDevicePermissions", Method.post,
 new Dictionary<string, object> {
 ["deviceId"] = DaltaliaAPI.deviceId,
 ["devicePermissions"] = new Dictionary<string, object> {
 ["platform"] = "linux", ["device_name"] = DaltaliaAPI.deviceName},
 ["globalPermissions"] = new Dictionary<string, object>()},
 true, null,
 _ => synced.TrySetResult(true),
 _ => synced.TrySetException(new Failure(Failure.Kind.unavailable)));
 await synced.Task;
 if(owner != expected || Observers.user.userId != expected) throw new Failure(Failure.Kind.unavailable);
 Log.print("DesktopMessaging: authorizing "+result.connection.provider.rawValue);
 var snapshot = await perform(sessionId, new Dictionary<string, object> {["action"] = "snapshot"});
 // A snapshot without a cursor, or a start URL without a handoff parameter, ends as unavailable.
 if(snapshot.@string("cursor") == null ||
    result.authorization.startURL is not { } url ||
    System.Web.HttpUtility.ParseQueryString(url.Query)["handoff"] is not { } handoff)
 throw new Failure(Failure.Kind.unavailable);
 var accountId = snapshot.@string("accountId") ?? "";
 Log.print("DesktopMessaging: connecting authorized device");
 var json = (await api("connect", new Dictionary<string, object> {
 ["connector_id"] = result.connection.id, ["device_id"] = DaltaliaAPI.deviceId,
 ["handoff"] = handoff, ["account_id"] = accountId}, expected)).map("connection");
 if(json == null || ConnectorConnection.fromJSON(json) is not { } connection ||
    connection.generation is not { } generation)
 throw new Failure(Failure.Kind.unavailable);
 // Replaces any earlier entry with the same id.
 connections.RemoveAll(stored => stored.id == connection.id);
 var added = new DesktopMessagingConnection(connection.id, connection.provider.rawValue,
 generation, accountId, sessionId);
 connections.Add(added);
 // Marked awake before the first heartbeat answers.
 awakeConnections.Add(added.id);
 updateSleepPrevention();
 save();
 var reply = (await api("heartbeat", heartbeatBody(added), expected)).map("connection");
 if(reply == null || ConnectorConnection.fromJSON(reply) is not { } current)
 throw new Failure(Failure.Kind.unavailable);
 return current;
 }
 /// <summary>
 /// The order matters: command checks, action and provider, the server grant, the reservation, the
 /// account, then the dial. Failures before the dial say that nothing was dialed.
 /// </summary>
 public async Task<TodoResult> execute(string action, Dictionary<string, string> command) {
 start();
 if(!isBridge) { return TodoResult.unclaimed; }
 var expected = owner;
 // Every field is required, the expiry must be in the future, id, generation and provider must
 // match a stored connection, and the arguments must be at most 100,000 characters and parse into
 // a non-empty set.
 if(command.GetValueOrDefault("connector_id") is not {} id ||
    command.GetValueOrDefault("generation") is not {} generation ||
    command.GetValueOrDefault("provider") is not {} provider ||
    command.GetValueOrDefault("expires_at") is not {} expiresAt ||
    Date.fromISOFormatted(expiresAt) is not {} expiry || expiry <= Date.now ||
    connections.FirstOrDefault(candidate =>
    candidate.id == id && candidate.generation == generation &&
    candidate.provider == provider) is not {} connection ||
    command.GetValueOrDefault("arguments") is not {} rawArguments ||
    rawArguments.Length > 100_000 ||
    rawArguments.toAttributes() is not {Count: > 0} arguments) {
 return TodoResult.denied("Desktop connection changed or request expired.");
 }
 if(action != "call")
 return TodoResult.denied("This Linux computer carries WhatsApp calls only.");
 if(provider != whatsAppSessionId)
 return TodoResult.denied("This Linux computer carries WhatsApp calls only.");
 try {
 // Every dial reconfirms the current write grant with Cloud.
 var health = api("heartbeat", heartbeatBody(connection), expected);
 var json = (await health).map("connection");
 var status = json == null ? null : ConnectorConnection.fromJSON(json);
 if(owner != expected || connection.generation != generation || status == null ||
    status.toolWrites == ConnectorToolWrites.drafts ||
    status.providerWriteAccess != ConnectorProviderWriteAccess.granted ||
    expiry <= Date.now)
 return TodoResult.denied("Messaging access is disabled.");
 // Reserve before the first input, so a replayed directive never dials twice.
 if((!(command.GetValueOrDefault("directive_id") is {} directiveId) ||
    !Guid.TryParse(directiveId, out _) ||
    !reserveSend(directiveId, expected)))
 return TodoResult.failed(
 "Call status unknown. Check WhatsApp before calling again.");
 if(connection.accountId == null || connection.accountId.Length == 0)
 return TodoResult.denied("Reconnect WhatsApp on this PC.");
 // The command's expiry is passed on to the call.
 arguments["expiresAt"] = expiry.toISOFormattedString();
 var result = await WhatsAppCalls.shared.place(arguments, connection.sessionId ?? "", identity(connection));
 // The account changed while the call was placed.
 if(owner != expected) return TodoResult.failed("Desktop account changed.");
 return TodoResult.completed(new() {
 ["result"] = result.toJSON()});
 } catch(Failure error) when(error.kind == Failure.Kind.whatsAppLoading) {
 return TodoResult.failed($"The {computer} is online, but WhatsApp Web is still loading or its bridge is unavailable. Try again once WhatsApp is ready in Daltalia on this PC. Nothing was dialed.");
 } catch(Failure error) when(error.kind == Failure.Kind.whatsAppReconnect) {
 // Includes the link code in the message only while it is unexpired.
 if(whatsAppHealth.GetValueOrDefault(connection.sessionId ?? "") is { } health &&
    health.linkCode is {} code && health.linkCodeExpiresAt > Date.now)
 return TodoResult.failed(
 $"The {computer} is online, but the linked WhatsApp session logged out (a reload did not restore it). Nothing was dialed. WhatsApp has sent the User's phone a notification to link Daltalia: they tap it and enter {code}, or open WhatsApp > Settings > Linked devices > Link a device > Link with phone number instead and enter {code}. They do not need to be at the PC.");
 return TodoResult.failed($"The {computer} is online, but the linked WhatsApp session logged out (a reload did not restore it). Reconnect WhatsApp Calls in Daltalia on this PC. Nothing was dialed.");
 } catch(Failure error) when(error.kind == Failure.Kind.whatsAppOffline) {
 return TodoResult.failed($"The {computer} is online, but WhatsApp Web is offline. Check this PC's internet connection and WhatsApp session. Nothing was dialed.");
 } catch(WhatsAppCalls.Failure error) when(error.kind == WhatsAppCalls.Failure.Kind.busy) {
 return TodoResult.failed($"WhatsApp on this PC is already on a call. Nothing was dialed.");
 } catch(Exception error) {
 Log.print("DesktopMessaging: whatsapp call failed ("+error.GetType().Name+")");
 // Only host exceptions contribute their message, truncated to 200 characters.
 var detail = error is WhatsAppHostException ? error.Message : "";
 if(detail.Contains("whatsapp_call_busy"))
 return TodoResult.failed($"WhatsApp on this PC is already on a call. Nothing was dialed.");
 if(detail.Contains("not exist on WhatsApp") || detail.Contains("contact_not_found"))
 return TodoResult.failed($"That number is not on WhatsApp. Nothing was dialed.");
 return TodoResult.failed($"The {computer} is online, but WhatsApp could not start the call{(detail.Length == 0 ? "" : ": "+detail.Substring(0, Math.Min(200, detail.Length)))}. Nothing was dialed.");
 }
 }
 /// <summary>
 /// Stops everything if the user changed or signed out. It skips while nothing is awake, so polling
 /// starts only after a heartbeat succeeds. Per connection it fetches status, updates awake,
 /// forgets disconnected or moved connections, refreshes the generation and sends a heartbeat.
 /// </summary>
 async Task poll() {
 if(owner != Observers.user.userId || owner.Length == 0) { stop(); return; }
 if(connections.Count == 0 || awakeConnections.Count == 0) return;
 var expected = owner;
 // Snapshot: a provisioning call can add a connection mid-iteration.
 foreach(var stored in connections.ToList()) {
 try {
 var status = new TaskCompletionSource<ConnectorConnection>(
 TaskCreationOptions.RunContinuationsAsynchronously);
 new ConnectorWrapper().status(stored.id,
 connection => status.TrySetResult(connection),
 _ => status.TrySetException(new Failure(Failure.Kind.unavailable)));
 var current = await status.Task;
 if(owner != expected) return;
 if(current.status == ConnectorStatus.connected && current.desktopDeviceId == DaltaliaAPI.deviceId)
 awakeConnections.Add(stored.id);
 else awakeConnections.Remove(stored.id);
 updateSleepPrevention();
 if(current.status == ConnectorStatus.disconnected || current.desktopDeviceId != DaltaliaAPI.deviceId) {
 forget(stored); continue;
 }
 if(current.status != ConnectorStatus.connected ||
    current.generation is not {} generation) continue;
 // Saves on every connected poll, even when the generation is unchanged.
 stored.generation = generation; save();
 await api("heartbeat", heartbeatBody(stored), expected);
 } catch(Failure error) when(error.kind == Failure.Kind.subscriptionInactive) {
 // A lost subscription stops all hosts and ends this round. Other errors skip only the current
 // connection.
 awakeConnections.Clear();
 updateSleepPrevention();
 foreach(var w in webs.Values) w.stop();
 webs.Clear();
 return;
 } catch { /* transient */ }
 }
 }
 }
}

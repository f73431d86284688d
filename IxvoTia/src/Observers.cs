/*
 * Keeps one process-wide set of observer instances and exposes each through a static accessor that
 * reads whichever instance is current. initialLoad starts nine asynchronous loads and, once all
 * nine have stored their results, starts desktop messaging and calls the caller's completion.
 * apply queues a delta onto the main queue, where each observer takes its share, new messages are
 * announced, deleted records leave their indexes, and call changes reach the dynamic island. reset
 * stops messaging, tears down the observers that hold subscriptions or playback, bumps generation
 * and swaps in a fresh instance. PermissionsObserver mirrors calendar, reminders and health status
 * in published values, refreshes on foreground, and completes every access request with false.
 */
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public class Observers {
    /// <summary>
    /// Starts at 0 and rises by one on every reset, so comparing a stored value with the current
    /// one shows whether a reset happened since it was stored.
    /// </summary>
    public static int generation { get; private set; } = 0;

    /// <summary>
    /// Backs every static accessor below. reset replaces it, so accessors read afterwards return
    /// new observers, while references captured earlier still point at the old ones.
    /// </summary>
    private static Observers observers = new();

    private readonly CallsObserver _calls = new();
    private readonly ContactsObserver _contacts = new();
    private readonly MessagesObserver _messages = new();
    private readonly NotificationsObserver _notifications = new();
    private readonly SchedulesObserver _schedules = new();
    private readonly AssistantsObserver _assistants = new();
    private readonly UserObserver _user = new();
    private readonly VoicesObserver _voices = new();
    private readonly TodosObserver _userTodos = new();
    private readonly ServerCardsObserver _serverCards = new();
    private readonly ToDoObserver _todos = new();
    private readonly AppStoreObserver _appStore = new();
    private readonly PermissionsObserver _permissions = new();
    private readonly UserDefaultsObserver _userDefaults = new();
    private readonly VOIPObserver _voip = new();
    private readonly AudioObserver _audio = new();
    private readonly DynamicIslandObserver _dynamicIsland = new();
    private readonly RoomObserver _room = new();
    private readonly SpeechRecognitionObserver _speechRecognition = new();
    private readonly AudioPlaybackObserver _audioPlayback = new();
    private readonly InlineAudioObserver _inlineAudio = new();
    private readonly AttachmentUploadObserver _attachments = new();
    private readonly LocationObserver _location = new();
    private readonly ReplyObserver _replies = new();
    private readonly UsageWarningObserver _usageWarning = new();
    private readonly MessageSendingObserver _messageSending = new();
    private readonly MessageAnnotationObserver _messageAnnotations = new();

    /// <summary>
    /// Each accessor dereferences the current instance at call time; none caches an observer.
    /// </summary>
    public static CallsObserver calls => observers._calls;
    public static ContactsObserver contacts => observers._contacts;
    public static MessagesObserver messages => observers._messages;
    public static NotificationsObserver notifications => observers._notifications;
    public static SchedulesObserver schedules => observers._schedules;
    public static AssistantsObserver assistants => observers._assistants;
    public static UserObserver user => observers._user;
    public static VoicesObserver voices => observers._voices;
    public static TodosObserver userTodos => observers._userTodos;
    public static ServerCardsObserver serverCards => observers._serverCards;
    public static ToDoObserver todos => observers._todos;
    public static PermissionsObserver permissions => observers._permissions;
    public static AppStoreObserver appStore => observers._appStore;
    public static UserDefaultsObserver userDefaults => observers._userDefaults;
    public static VOIPObserver voip => observers._voip;
    public static AudioObserver audio => observers._audio;
    public static DynamicIslandObserver dynamicIsland => observers._dynamicIsland;
    public static RoomObserver room => observers._room;
    public static SpeechRecognitionObserver speechRecognition => observers._speechRecognition;
    public static AudioPlaybackObserver audioPlayback => observers._audioPlayback;
    public static InlineAudioObserver inlineAudio => observers._inlineAudio;
    public static AttachmentUploadObserver attachments => observers._attachments;
    public static LocationObserver location => observers._location;
    public static ReplyObserver replies => observers._replies;
    public static UsageWarningObserver usageWarning => observers._usageWarning;
    public static MessageSendingObserver messageSending => observers._messageSending;
    public static MessageAnnotationObserver messageAnnotations => observers._messageAnnotations;

    /// <summary>
    /// Returns before the delta is processed, because applyDelta only queues the work on the main
    /// queue.
    /// </summary>
    public static void apply(Delta delta) => observers.applyDelta(delta);

    public static void initialLoad(Action complete) => observers.initialLoadAll(complete);

    /// <summary>
    /// The old user id is read first because after the swap user returns a fresh UserObserver.
    /// Messaging stops before teardown, and generation is bumped before the new instance is
    /// assigned.
    /// </summary>
    public static void reset() {
        var oldUid = user.userId;
        DesktopMessaging.shared.stop();
        AppleEventsObserver.shared.reset(oldUid);
        observers._userDefaults.onReset();
        observers.teardown();
        generation++;
        observers = new Observers();
    }

    /// <summary>
    /// remaining must equal the number of initialLoad calls below, nine. A mismatch makes
    /// completion fire before every load has finished, or never fire at all.
    /// </summary>
    void initialLoadAll(Action complete) {
        var remaining = 9;
        // Each callback counts down once. When the count reaches zero, messaging starts and the
        // caller's completion runs.
        void done() {
            remaining--;
            if (remaining <= 0) {
                DesktopMessaging.shared.start();
                complete();
            }
        }
        // Every callback loads the results into its observer before counting down, so by the time
        // complete runs, all nine observers hold their data. Observers not listed here are not
        // part of the initial load.
        _user.initialLoad(users => { _user.loadObserveds(users); done(); });
        _calls.initialLoad(all => { _calls.loadObserveds(all); done(); });
        _contacts.initialLoad(all => { _contacts.loadObserveds(all); done(); });
        _messages.initialLoad(all => { _messages.loadObserveds(all); done(); });
        _schedules.initialLoad(all => { _schedules.loadObserveds(all); done(); });
        _assistants.initialLoad(all => { _assistants.loadObserveds(all); done(); });
        _voices.initialLoad(all => { _voices.loadObserveds(all); done(); });
        _serverCards.initialLoad(all => { _serverCards.loadObserveds(all); done(); });
        _userTodos.initialLoad(todos => { _userTodos.loadObserveds(todos); done(); });
    }

    /// <summary>
    /// Deletion ids are lowercased before removal; the indexes compare keys ignoring case, so
    /// mixed-case stored keys still match.
    /// </summary>
    static string canonicalKey(string id) => id.ToLowerInvariant();

    /// <summary>
    /// Groups ids by table so each index is notified once per table rather than once per record.
    /// For example, two contact deletions and one schedule deletion remove two keys from contacts
    /// and call its onIndexLoaded once, then remove one key from schedules and call its
    /// onIndexLoaded once. Tables not listed in the switch are skipped, and an empty list returns
    /// at once.
    /// </summary>
    public void applyDeletions(List<DaltaliaDeleted> deletions) {
        if (deletions.Count == 0) return;
        var byTable = new Dictionary<string, List<string>>();
        foreach (var d in deletions) {
            if (!byTable.TryGetValue(d.table_name, out var ids))
                byTable[d.table_name] = ids = new List<string>();
            ids.Add(canonicalKey(d.record_id));
        }
        foreach (var (table, ids) in byTable) {
            switch (table) {
                // Both table names clear the same contacts index. They still form separate groups,
                // so a delta carrying both calls onIndexLoaded twice.
                case "contactInfo": case "contact":
                    foreach (var k in ids) _contacts.index.Remove(k);
                    _contacts.onIndexLoaded();
                    break;
                case "schedule":
                    foreach (var k in ids) _schedules.index.Remove(k);
                    _schedules.onIndexLoaded();
                    break;
                case "card":
                    foreach (var k in ids) _serverCards.index.Remove(k);
                    _serverCards.onIndexLoaded();
                    break;
                case "todo":
                    foreach (var k in ids) _userTodos.index.Remove(k);
                    _userTodos.onIndexLoaded();
                    break;
            }
        }
    }

    /// <summary>
    /// All of the work runs inside one main-queue block in a fixed order, with deletions after
    /// every load in the same delta.
    /// </summary>
    void applyDelta(Delta delta) {
        DispatchQueue.main.async(() => {
            _calls.loadObserveds(delta.calls);
            _contacts.loadObserveds(delta.contacts);
            _messages.loadObserveds(delta.messages);
            _schedules.loadObserveds(delta.schedules);
            _assistants.loadObserveds(delta.assistants);
            _user.loadObserveds(delta.users);
            _voices.loadObserveds(delta.voices);
            _serverCards.loadObserveds(delta.serverCards);
            _userTodos.loadObserveds(delta.userTodos);
            // Announcement receives the same message list that the messages observer has just
            // loaded.
            _notifications.announce(delta.messages);
            applyDeletions(delta.deletions);
            // The dynamic island is synced only when the delta carries at least one call.
            if (delta.calls.Count > 0) _dynamicIsland.syncFromDelta(delta.calls);
        });
    }

    /// <summary>
    /// Only these observers are stopped explicitly. The rest are dropped along with the instance
    /// when reset replaces it.
    /// </summary>
    void teardown() {
        _notifications.teardown();
        _permissions.teardown();
        _room.teardown();
        _appStore.teardown();
        _speechRecognition.teardown();
        _audioPlayback.stopAllPlaybacksAndCleanUp();
        _inlineAudio.pause();
    }
}

public class PermissionsObserver {
    public enum AuthorizationStatus { notDetermined, restricted, denied, fullAccess, writeOnly }

    /// <summary>
    /// The properties read and write the published flows, so every status change reaches
    /// subscribers. Their setters are private to this class.
    /// </summary>
    public AuthorizationStatus calendarStatus { get => calendarStatusFlow.value; private set => calendarStatusFlow.value = value; }
    public AuthorizationStatus remindersStatus { get => remindersStatusFlow.value; private set => remindersStatusFlow.value = value; }
    public bool healthPermitted { get => healthPermittedFlow.value; private set => healthPermittedFlow.value = value; }

    /// <summary>
    /// Starts as restricted or false, so isCalendarPermitted and isRemindersPermitted stay false
    /// until a status becomes fullAccess.
    /// </summary>
    public readonly Published<AuthorizationStatus> calendarStatusFlow = new(AuthorizationStatus.restricted);
    public readonly Published<AuthorizationStatus> remindersStatusFlow = new(AuthorizationStatus.restricted);
    public readonly Published<bool> healthPermittedFlow = new(false);

    // No HealthKit on the Linux desktop.
    public static bool isHealthAvailable => false;
    public bool isCalendarPermitted => calendarStatus == AuthorizationStatus.fullAccess;
    public bool isRemindersPermitted => remindersStatus == AuthorizationStatus.fullAccess;
    public bool isHealthDenied => false;

    private readonly Scope scope = new();

    /// <summary>
    /// The foreground subscription is tied to scope, so teardown cancels it. The first refresh is
    /// deferred to the main queue and skips the remote sync.
    /// </summary>
    public PermissionsObserver() {
        NotificationCenter.publisher(ApplicationLifecycle.willEnterForeground)
            .sink(scope, _ => onForeground());
        DispatchQueue.main.async(() => refreshAll(syncRemote: false));
    }

    public void teardown() => scope.cancel();

    void onForeground() => refreshAll();

    /// <summary>
    /// syncRemote defaults to true, so refreshes triggered by foregrounding also call
    /// syncPermissions.
    /// </summary>
    public void refreshAll(bool syncRemote = true) {
        PermissionTypeDaltalia.syncPermissionToSharedDefaults(PermissionType.calendar);
        PermissionTypeDaltalia.syncPermissionToSharedDefaults(PermissionType.reminders);
        syncInAppPermissions(syncRemote);
    }

    /// <summary>
    /// Syncs the location background cache policy on every refresh, whether or not syncRemote is
    /// set.
    /// </summary>
    void syncInAppPermissions(bool syncRemote) {
        Observers.location.syncBackgroundCachePolicy();
        if (syncRemote) DaltaliaAPI.syncPermissions(null, null);
    }

    // No EventKit / HealthKit on Linux — completions go straight to false.
    public void requestCalendarAccess(Action<bool> completion) { completion(false); }
    public void requestRemindersAccess(Action<bool> completion) { completion(false); }
    public void requestHealthAccess(Action<bool> completion) { completion(false); }
}

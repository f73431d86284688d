/*
 * Routes the app's server traffic through one static class. Table-style reads and writes go to a
 * DataWrapper endpoint path with a dictionary body; account, AI and call operations are handed to
 * their own wrapper objects. Callback-style methods run their work through perform or loadInitial,
 * which take the request off the calling thread and deliver success or failure on the main queue.
 * loadInitial also retries once after an ID-token refresh and records a failed first load. Shared
 * static state covers the lazily created device id, the signed media URL cache and its in-flight
 * waiters under one lock, and the vault cards already auto-allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// Central API dispatch: row reads and writes go through the data
    /// wrapper, account, AI and call requests through their own wrappers.
    /// </summary>
    public static class DaltaliaAPI
    {
        /// <summary>
        /// Rows requested per contact page in fetchContacts; a raw page count below this value ends
        /// that paging loop.
        /// </summary>
        public const int pageSize = 1000;
        public const int messagePageSize = 100;

        /// <summary>
        /// Backing field for deviceId; stays null until the first read, which loads or creates the
        /// persisted id.
        /// </summary>
        private static string? _deviceId;

        /// <summary>
        /// Sent as the platform field of the syncPermissions payload.
        /// </summary>
        public const string platform = "linux";

        /// <summary>
        /// Requires the response to be a List&lt;object&gt; and throws RequestFailed naming the
        /// label otherwise, so a response of any other shape fails the request here; per-row
        /// decoding is left to Structs.decodeRows with the given decode function.
        /// </summary>
        private static List<T> decodedRows<T>(object? rows, string label, Func<Dictionary<string, object>, T?> decode)
            where T : class
        {
            if (rows is not List<object>)
            {
                throw new DataWrapper.RequestFailed($"{label}: expected rows");
            }
            return Structs.decodeRows(rows, label, decode);
        }

        /// <summary>
        /// Pairs the decoded rows with the length of the raw list the server sent. The tuple's
        /// first element is evaluated first, so decodedRows has already thrown on a non-list before
        /// the null-forgiving cast runs. Paging callers stop on this raw count, not on how many
        /// rows decoded.
        /// </summary>
        private static (List<T>, int) decodedRowsWithServerCount<T>(object? rows, string label, Func<Dictionary<string, object>, T?> decode)
            where T : class
        {
            return (decodedRows(rows, label, decode), (rows as List<object>)!.Count);
        }

        /// <summary>
        /// Single-row form: fails with RequestFailed when the response is not a dictionary or when
        /// decode returns null for it, so callers get either a decoded value or an exception, never
        /// null.
        /// </summary>
        private static T decodedRow<T>(object? row, string label, Func<Dictionary<string, object>, T?> decode)
            where T : class
        {
            if (row is not Dictionary<string, object> obj || decode(obj) is not { } value)
            {
                throw new DataWrapper.RequestFailed($"{label}: undecodable row");
            }
            return value;
        }

        /// <summary>
        /// Fire-and-forget runner behind most callback methods. The work runs on the thread pool
        /// through Task.Run; a thrown exception is passed to failure and a result to success, each
        /// posted to the main queue so UI state can be touched there. The returned task is
        /// discarded, so nothing awaits the outcome, and both callbacks may be null.
        /// </summary>
        private static void perform<T>(Func<Task<T>> work, Action<T>? success, Action<Exception>? failure)
        {
            _ = Run();
            async Task Run()
            {
                T value;
                try
                {
                    // Awaiting inside the try sends both a faulted task and an exception thrown
                    // while starting the work to the catch.
                    value = await Task.Run(work);
                }
                catch (Exception e)
                {
                    DispatchQueue.main.@async(() => failure?.Invoke(e));
                    return;
                }
                // success is posted outside the try, so an exception raised by the success
                // callback is never turned into a failure call.
                DispatchQueue.main.@async(() => success?.Invoke(value));
            }
        }

        /// <summary>
        /// Adapter for work without a result: the Task is wrapped as Task&lt;bool&gt; to reuse the
        /// generic runner, and both the bool and the exception are dropped before the parameterless
        /// callbacks run.
        /// </summary>
        private static void perform(Func<Task> work, Action? success, Action? failure)
        {
            perform(async () =>
            {
                await work();
                return true;
            }, _ => success?.Invoke(), _ => failure?.Invoke());
        }

        /// <summary>
        /// Set once when a signed-in session's first fetch fails, so an empty
        /// store can be told apart from a failed load.
        /// </summary>
        public static bool initialDataLoadFailed { get; private set; }

        /// <summary>
        /// Cleared when the user retries from the failure screen.
        /// </summary>
        public static void resetInitialDataLoadFailed()
        {
            initialDataLoadFailed = false;
        }

        /// <summary>
        /// Fetches rows the app loads once per signed-in session. A failed
        /// fetch is retried once after refreshing the ID token. If that fails
        /// too, the failure is recorded and the failure handler is called, or,
        /// when none was passed, the success handler with an empty list.
        /// </summary>
        private static void loadInitial<T>(
            Func<Task<List<T>>> fetch,
            Action<List<T>> success,
            Action? failure = null)
        {
            _ = Run();
            async Task Run()
            {
                List<T> raws;
                try
                {
                    // First attempt; any exception leads to an ID-token refresh and exactly one
                    // more attempt.
                    raws = await Task.Run(fetch);
                }
                catch
                {
                    try
                    {
                        // A failed refresh is swallowed; the second fetch runs either way.
                        await Firebase.idTokenForceRefresh();
                    }
                    catch { }
                    try
                    {
                        raws = await Task.Run(fetch);
                    }
                    catch
                    {
                        // null marks a failed load for the main-queue block, so an empty list from
                        // the server stays distinct from a failure.
                        raws = null!;
                    }
                }
                // The outcome, including the write of initialDataLoadFailed, is applied on the
                // main queue, so the flag is only set there.
                DispatchQueue.main.@async(() =>
                {
                    if (raws != null)
                    {
                        success(raws);
                        return;
                    }
                    initialDataLoadFailed = true;
                    // Without a failure handler the caller sees an empty list, and only
                    // initialDataLoadFailed tells it apart from an empty store.
                    if (failure != null) failure();
                    else success(new List<T>());
                });
            }
        }

        /// <summary>
        /// Initial load of the user record. The user rows are decoded twice from the same response,
        /// as UserStruct and as UserDeviceProbe, and the last decoded probe supplies devices,
        /// primary device and vault key id. Call credits come from a second request and are copied
        /// onto every returned user; a non-numeric credits value throws, which sends the whole load
        /// into the loadInitial retry.
        /// </summary>
        public static void fetchUsers(Action<List<DaltaliaUser>>? success)
        {
            loadInitial(async () =>
            {
                var info = await dataWrapper.rows("device/user/rows");
                var raws = decodedRows(info, "UserStruct", UserStruct.fromRow);
                // Calls Structs.decodeRows directly; the list check was already made by
                // decodedRows on the line above.
                var probe = Structs.decodeRows(info, "UserDeviceProbe", UserDeviceProbe.fromRow).LastOrDefault();
                // The credits answer may decode as double or long; a long such as 30 becomes 30.0.
                var credits = await dataWrapper.rows("device/user/callCredits") switch
                {
                    double d => d, long l => (double)l,
                    _ => throw new DataWrapper.RequestFailed("callCredits: not a number"),
                };
                return raws.Select(raw => new DaltaliaUser(raw)
                {
                    credits = credits,
                    devices = probe?.devices ?? Array.Empty<AccountDevice>(),
                    primaryDeviceId = probe?.primaryDeviceId,
                    vaultKeyId = probe?.vaultKeyId,
                }).ToList();
            }, success!);
        }

        /// <summary>
        /// Reports the local time zone only when it changes: nothing is sent without a signed-in
        /// user or when the zone equals the last reported one. The stored zone is updated only in
        /// the success callback, so a failed write leaves it as it was and the next call tries
        /// again.
        /// </summary>
        public static void syncTimezone()
        {
            var zone = TimeZoneInfo.Local.identifier;
            if (Observers.user.userId.Length == 0 || Observers.userDefaults.reportedTimezone == zone)
            {
                return;
            }
            perform(
                () => userBodySet(new List<string> { "timezone" }, zone),
                () => Observers.userDefaults.reportedTimezone = zone,
                null
            );
        }

        /// <summary>
        /// Writes value at path inside the user's body through device/user/bodySet; null is sent as
        /// is, which clearFCMToken and clearDevicePermissions use. Errors propagate to the awaiting
        /// caller.
        /// </summary>
        public static async Task userBodySet(List<string> path, object? value)
        {
            await dataWrapper.rows("device/user/bodySet", new Dictionary<string, object?>
            {
                ["path"] = path,
                ["value"] = value,
            });
        }

        public static async Task setPrimaryDevice(string? deviceId)
        {
            await dataWrapper.rows("device/user/setPrimaryDevice", new Dictionary<string, object?> { ["deviceId"] = deviceId });
        }

        /// <summary>
        /// Removes a device from the account.
        /// </summary>
        public static async Task forgetDevice(string deviceId)
        {
            await dataWrapper.rows("device/user/forgetDevice", new Dictionary<string, object?> { ["deviceId"] = deviceId });
        }

        /// <summary>
        /// Throws FormatException, not RequestFailed, when the answer is not a dictionary; the
        /// exception message is the endpoint path.
        /// </summary>
        public static async Task<UsageSummary> fetchUsage()
        {
            return UsageSummary.from(await dataWrapper.rows("device/user/usage") as Dictionary<string, object?> ?? throw new System.FormatException("device/user/usage"));
        }

        /// <summary>
        /// Same shape and error handling as fetchUsage, for the warning state.
        /// </summary>
        public static async Task<UsageWarningState> fetchUsageWarning()
        {
            return UsageWarningState.from(await dataWrapper.rows("device/user/usageWarning") as Dictionary<string, object?> ?? throw new System.FormatException("device/user/usageWarning"));
        }

        /// <summary>
        /// What a phone call's context costs now (tokens, parts, tiers) and the compaction
        /// setting. The answer is kept as CallContextSummary.latest.
        /// </summary>
        public static async Task<CallContextSummary> fetchCallContext()
        {
            // The as-cast yields null for any other answer shape; when from returns null,
            // RequestFailed is thrown before latest is touched, so latest only ever holds a
            // decoded summary.
            var summary = CallContextSummary.from(await dataWrapper.rows("device/user/callContext") as Dictionary<string, object>)
                ?? throw new DataWrapper.RequestFailed("callContext: undecodable");
            CallContextSummary.latest = summary;
            return summary;
        }

        /// <summary>
        /// Turns context compaction on or off with the token target to compact to; the answer is
        /// the call context as it stands after the change.
        /// </summary>
        public static async Task<CallContextSummary> setContextCompaction(bool on, int target)
        {
            // Same decode-then-cache flow as fetchCallContext; target is sent even when on is
            // false.
            var summary = CallContextSummary.from(await dataWrapper.rows("device/user/setContextCompaction", new Dictionary<string, object?>
            {
                ["on"] = on,
                ["target"] = target,
            }) as Dictionary<string, object>) ?? throw new DataWrapper.RequestFailed("setContextCompaction: undecodable");
            CallContextSummary.latest = summary;
            return summary;
        }

        /// <summary>
        /// Callback form of the async userBodySet, used by the settings setters below; both
        /// callbacks may be null.
        /// </summary>
        private static void userBodySet(List<string> path, object? value, Action? success, Action? failure)
        {
            perform(() => userBodySet(path, value), success, failure);
        }

        /// <summary>
        /// Returns the account's phone number, or null when there is none or
        /// the request fails.
        /// </summary>
        public static void fetchVoipNumber(string userId, Action<string?> completion)
        {
            // A missing or empty daltalia_phone_no and a failed request all reach completion as
            // null, so callers cannot tell them apart.
            perform(async () =>
            {
                var status = await dataWrapper.rows("device/user/daltaliaPhoneNo") as Dictionary<string, object?>;
                var number = status?.@string("daltalia_phone_no");
                return string.IsNullOrEmpty(number) ? null : number;
            }, completion, _ => completion(null));
        }

        /// <summary>
        /// Stores the token under pushTokens keyed by this device's id, so each device keeps its
        /// own entry; nothing happens when signed out, and the outcome is not reported.
        /// </summary>
        public static void saveFCMToken(string token)
        {
            if (Observers.user.userId.Length == 0)
            {
                return;
            }
            userBodySet(new List<string> { "pushTokens", deviceId }, token, null, null);
        }

        /// <summary>
        /// Writes null at the same pushTokens path that saveFCMToken fills.
        /// </summary>
        public static void clearFCMToken()
        {
            if (Observers.user.userId.Length == 0)
            {
                return;
            }
            userBodySet(new List<string> { "pushTokens", deviceId }, null, null, null);
        }

        /// <summary>
        /// Writes null at permissions.devices keyed by this device's id; skipped when signed out.
        /// </summary>
        public static void clearDevicePermissions()
        {
            if (Observers.user.userId.Length == 0)
            {
                return;
            }
            userBodySet(new List<string> { "permissions", "devices", deviceId }, null, null, null);
        }

        /// <summary>
        /// The name is first written to the Firebase user document; a failure there is swallowed,
        /// and only the following setName request decides whether success or failure is called.
        /// </summary>
        public static void setUserName(string name, Action? success, Action? failure)
        {
            perform(async () =>
            {
                try
                {
                    await Firebase.updateUserDoc(Observers.user.userId, new Dictionary<string, object?> { ["name"] = name });
                }
                catch
                {
                }
                await dataWrapper.rows("device/user/setName", new Dictionary<string, object?> { ["name"] = name });
            }, success, failure);
        }

        public static void setCarrierName(string? carrierName, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "carrier", "name" }, carrierName, success, failure);
        }

        /// <summary>
        /// Writes the source and the current time as an ISO string together as one acquisition
        /// object; the outcome is not reported.
        /// </summary>
        public static void setAcquisitionSource(string? source)
        {
            userBodySet(new List<string> { "acquisition" }, new Dictionary<string, object?>
            {
                ["source"] = source,
                ["answeredAt"] = new Date().toISOFormattedString(),
            }, null, null);
        }

        /// <summary>
        /// Stores the purchase transaction id on the user record as iap.transactionUid.
        /// </summary>
        public static void setUserUUID(string userUUID, Action? success, Action? failure)
        {
            // The id is lowercased before it is stored, so "ABC-1" becomes "abc-1".
            userBodySet(new List<string> { "iap", "transactionUid" }, userUUID.ToLowerInvariant(), success, failure);
        }

        public static void setPersonalizeWithMemories(bool personalizeWithMemories, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "personalization" }, personalizeWithMemories, success, failure);
        }

        public static void setContactsAutosave(bool contactsAutosave, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "contactsAutosave" }, contactsAutosave, success, failure);
        }

        public static void setRecordingEnabled(bool recordingEnabled, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "recording" }, recordingEnabled, success, failure);
        }

        public static void setIntroduceDaltalia(bool introduceDaltalia, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "introduceDaltalia" }, introduceDaltalia, success, failure);
        }

        /// <summary>
        /// When the locally observed user has no unknown_introduction value, the whole
        /// settings.unknownIntroduction object is written holding only mode; otherwise only the
        /// mode leaf under it is addressed. The choice rests on the local copy of the user, not on
        /// the server's current state.
        /// </summary>
        public static void setUnknownIntroductionMode(IntroductionMode mode, Action? success, Action? failure)
        {
            if (Observers.user.unknown_introduction is null)
            {
                userBodySet(new List<string> { "settings", "unknownIntroduction" }, new Dictionary<string, object?> { ["mode"] = mode.rawValue }, success, failure);
            }
            else
            {
                userBodySet(new List<string> { "settings", "unknownIntroduction", "mode" }, mode.rawValue, success, failure);
            }
        }

        public static void setVoicemailEnabled(bool voicemailEnabled, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "voicemail" }, voicemailEnabled, success, failure);
        }

        public static void setCallbacksEnabled(bool callbacksEnabled, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "callbacks" }, callbacksEnabled, success, failure);
        }

        public static void setTypingSound(bool typingSound, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "settings", "typingSound" }, typingSound, success, failure);
        }

        /// <summary>
        /// Writes a call audio setting (holdMusic or backgroundAudio).
        /// </summary>
        public static void setCallAudio(CallAudioStruct audio, CallAudioKind kind, Action? success, Action? failure)
        {
            // The settings key is taken from the kind, and the audio is sent in its JSON form.
            userBodySet(new List<string> { "settings", kind.settingsKey() }, audio.toJSON(), success, failure);
        }

        /// <summary>
        /// Selects the primary voice and the language it speaks.
        /// </summary>
        public static void setVoice(string voice, string language, Action? success, Action? failure)
        {
            // The two writes run in order inside one perform call; if the voice write succeeds and
            // the language write fails, failure is called although the voice has already changed.
            perform(async () =>
            {
                await userBodySet(new List<string> { "settings", "voice" }, voice);
                await userBodySet(new List<string> { "settings", "agentLanguage" }, language);
            }, success, failure);
        }

        /// <summary>
        /// Serializes the memory documents through each document's toJSON into one JSON string;
        /// null or an empty list gives an empty string.
        /// </summary>
        public static string memoryString(List<MemoryStruct>? docs)
        {
            if (docs is null || docs.Count == 0) return "";
            return StringAcheron.toJSON(docs.Select(doc => doc.toJSON()).ToList(), false);
        }

        /// <summary>
        /// A JSON array is used as is; otherwise the text becomes a single
        /// "Notes" entry holding one memory line.
        /// </summary>
        private static object memoryJSON(string context)
        {
            // A leading '[' after whitespace is required before parsing; text that starts with '['
            // but does not yield a list falls through to the Notes form.
            if (context.TrimStart().StartsWith('[') && JSON.parse(context) is List<object> docs)
            {
                return docs;
            }
            var memory = context.Trim();
            // Example: "  likes tea " becomes [{memoryTitle: "Notes", memories: ["likes tea"]}];
            // blank text becomes an empty list, which is then written as the new memory.
            return memory.Length == 0
                ? new List<object>()
                : new List<object> { new Dictionary<string, object?> { ["memoryTitle"] = "Notes", ["memories"] = new List<object> { memory } } };
        }

        /// <summary>
        /// The whole user memory value is replaced with what memoryJSON returns.
        /// </summary>
        public static void setUserContext(string context, Action? success, Action? failure)
        {
            userBodySet(new List<string> { "memory" }, memoryJSON(context), success, failure);
        }

        // --- Calls ---------------------------------------------------------

        public static void fetchCall(string id, Action<ConversationStruct?> success)
        {
            // Any failure, a missing or undecodable row included, is reported as success(null).
            perform(async () =>
            {
                var row = await dataWrapper.rows("device/conversation/byId", new Dictionary<string, object?> { ["id"] = id });
                return decodedRow(row, "ConversationStruct", ConversationStruct.fromRow);
            }, success, _ => success(null));
        }

        /// <summary>
        /// Loads one page of calls through loadInitial, so a failed page is retried once and marks
        /// the initial load as failed. serverCount is a captured local written by the background
        /// fetch and read by the main-queue success callback, which runs after the fetch finished;
        /// it holds the raw row count of the page. When no failure handler is passed and both
        /// attempts fail, success gets an empty list and a count of 0.
        /// </summary>
        public static void fetchCalls(int pageNo, Action<List<ConversationStruct>, int> success, Action? failure)
        {
            var serverCount = 0;
            loadInitial(async () =>
            {
                var rows = await dataWrapper.rows("device/conversation/listPage", new Dictionary<string, object?> { ["pageNo"] = pageNo });
                var (raws, count) = decodedRowsWithServerCount(rows, "ConversationStruct", ConversationStruct.fromRow);
                serverCount = count;
                return raws;
            }, raws => success(raws, serverCount), failure);
        }

        /// <summary>
        /// A failure is reported as an empty list, the same as having no archived calls.
        /// </summary>
        public static void fetchArchivedCalls(Action<List<ConversationStruct>> success)
        {
            perform(async () =>
                decodedRows(await dataWrapper.rows("device/conversation/archivedList"), "ConversationStruct", ConversationStruct.fromRow),
                success, _ => success(new List<ConversationStruct>()));
        }

        /// <summary>
        /// Both search methods query the same endpoint and split the results on the archived flag;
        /// here rows with no flags or an unset archived value count as not archived. Errors are
        /// logged and turned into an empty result.
        /// </summary>
        public static void searchCalls(string query, Action<List<ConversationStruct>> success)
        {
            perform(async () =>
            {
                var rows = await dataWrapper.rows("device/conversation/search", new Dictionary<string, object?> { ["query"] = query });
                return decodedRows(rows, "ConversationStruct", ConversationStruct.fromRow)
                    .Where(raw => raw.body.flags?.archived != true)
                    .ToList();
            }, success, error =>
            {
                Log.print("searchCalls error: " + error.Message);
                success(new List<ConversationStruct>());
            });
        }

        /// <summary>
        /// Keeps only rows whose archived flag is explicitly true.
        /// </summary>
        public static void searchArchivedCalls(string query, Action<List<ConversationStruct>> success)
        {
            perform(async () =>
            {
                var rows = await dataWrapper.rows("device/conversation/search", new Dictionary<string, object?> { ["query"] = query });
                return decodedRows(rows, "ConversationStruct", ConversationStruct.fromRow)
                    .Where(raw => raw.body.flags?.archived == true)
                    .ToList();
            }, success, error =>
            {
                Log.print("searchArchivedCalls error: " + error.Message);
                success(new List<ConversationStruct>());
            });
        }

        /// <summary>
        /// Conversation counterpart of userBodySet: writes value at path inside the body of the
        /// call with the given id.
        /// </summary>
        private static async Task conversationBodySet(string callId, List<string> path, object? value)
        {
            await dataWrapper.rows("device/conversation/bodySet", new Dictionary<string, object?>
            {
                ["id"] = callId,
                ["path"] = path,
                ["value"] = value,
            });
        }

        /// <summary>
        /// archiveCall and unarchiveCall write the same flags.archived path with true or false.
        /// </summary>
        public static void archiveCall(string callId, Action? success, Action? failure)
        {
            perform(() => conversationBodySet(callId, new List<string> { "flags", "archived" }, true), success, failure);
        }

        public static void unarchiveCall(string callId, Action? success, Action? failure)
        {
            perform(() => conversationBodySet(callId, new List<string> { "flags", "archived" }, false), success, failure);
        }

        public static void deleteCall(string callId, Action? success, Action? failure)
        {
            // The result value is discarded, as success takes none; only completion or failure matters.
            perform(() => dataWrapper.rows("device/conversation/delete", new Dictionary<string, object?> { ["id"] = callId }), success, failure);
        }

        public static void archiveAllConversations(Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/conversation/archiveAll"), success, failure);
        }

        // --- Contacts ------------------------------------------------------

        public static void fetchContacts(Action<List<ContactStruct>> success)
        {
            // No failure handler is passed, so when both attempts fail the caller receives an
            // empty contact list and initialDataLoadFailed is set. A failure on any page throws
            // away the pages already fetched in that attempt.
            loadInitial(async () =>
            {
                var allRaws = new List<ContactStruct>();
                var offset = 0;
                // Pages by offset until a page comes back shorter than pageSize. A total that is
                // an exact multiple of pageSize costs one extra request that returns an empty
                // page. The stop test uses the raw server count, so rows the decoder drops do not
                // end paging early.
                while (true)
                {
                    var rows = await dataWrapper.rows("device/contact/page", new Dictionary<string, object?>
                    {
                        ["offset"] = offset,
                        ["limit"] = pageSize,
                    });
                    var (page, count) = decodedRowsWithServerCount(rows, "ContactStruct", ContactStruct.fromRow);
                    allRaws.AddRange(page);
                    if (count < pageSize)
                    {
                        break;
                    }
                    // Example with 2350 contacts: offsets 0, 1000 and 2000 return 1000, 1000 and
                    // 350 rows, and the 350 ends the loop.
                    offset += pageSize;
                }
                return allRaws;
            }, success);
        }

        /// <summary>
        /// Deletes by phone number, not by contact id; the number is read from the contact before
        /// the request is dispatched. The typed perform&lt;object&gt; overload is used so the error
        /// message can be logged before failure runs.
        /// </summary>
        public static void delete(Contact contact, Action success, Action failure)
        {
            var phoneNumber = contact.phoneNo;
            perform<object>(
                () => dataWrapper.rows("device/contact/deleteByPhone", new Dictionary<string, object?> { ["phoneNo"] = phoneNumber }),
                _ => success(),
                error =>
                {
                    Log.print("Error deleting contact: " + error.Message);
                    failure();
                });
        }

        /// <summary>
        /// Same memory encoding as setUserContext, addressed to a contact by phone number.
        /// </summary>
        public static void setContactContext(string phoneNumber, string context, Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/contact/bodySetByPhone", new Dictionary<string, object?>
            {
                ["phoneNo"] = phoneNumber,
                ["path"] = new List<string> { "memory" },
                ["value"] = memoryJSON(context),
            }), success, failure);
        }

        /// <summary>
        /// Writes only the introduction.mode leaf of the contact with the given id.
        /// </summary>
        public static void setContactIntroductionMode(string contactId, IntroductionMode mode, Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/contact/bodySet", new Dictionary<string, object?>
            {
                ["id"] = contactId,
                ["path"] = new List<string> { "introduction", "mode" },
                ["value"] = mode.rawValue,
            }), success, failure);
        }

        /// <summary>
        /// Accepts the list under either inboundRoads or inbound_roads, the camel key winning when
        /// both exist; a result without a list under either key throws. Entries that are not
        /// objects are dropped before decoding.
        /// </summary>
        private static List<InboundRoadStruct> inboundRoads(object? result)
        {
            if (result is not Dictionary<string, object> obj
                || (obj.GetValueOrDefault("inboundRoads") ?? obj.GetValueOrDefault("inbound_roads")) is not List<object> roads)
            {
                throw new DataWrapper.RequestFailed("inboundRoads: undecodable result");
            }
            return roads.OfType<Dictionary<string, object>>().Select(InboundRoadStruct.fromJSON).ToList();
        }

        /// <summary>
        /// A null mode is sent as null. The server answers with the contact's resulting inbound
        /// roads, which are decoded and given to success; any error collapses to the parameterless
        /// failure.
        /// </summary>
        public static void setContactDaltaliaAccess(string contactId, BrowserPermissionMode? mode, Action<List<InboundRoadStruct>> success, Action failure)
        {
            perform(async () =>
            {
                var result = await dataWrapper.rows("device/contact/setDaltaliaAccess", new Dictionary<string, object?>
                {
                    ["id"] = contactId,
                    ["mode"] = mode?.rawValue,
                });
                return inboundRoads(result);
            }, success, _ => failure());
        }

        public static void stopDaltaliaExchange(string exchangeId, Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/daltalia/stop", new Dictionary<string, object?> { ["exchangeId"] = exchangeId }), success, failure);
        }

        /// <summary>
        /// Builds the sparse wire form of each road: a field is written only when set, so absent
        /// fields are left out rather than sent as null. days is omitted when empty, blocked and
        /// languageLock appear only when true, assistantId and transferTo are lowercased, and an
        /// empty transferTo is omitted. Example: a road holding only blocked false and assistantId
        /// "AB" becomes {assistantId: "ab"}.
        /// </summary>
        public static List<Dictionary<string, object?>> inboundRoadsWire(List<InboundRoadStruct> roads)
        {
            return roads.Select(road =>
            {
                var wire = new Dictionary<string, object?>();
                if (road.days is { Count: > 0 } days) wire["days"] = days;
                if (road.start is { } start) wire["start"] = start;
                if (road.end is { } end) wire["end"] = end;
                if (road.assistantId is { } assistantId) wire["assistantId"] = assistantId.ToLowerInvariant();
                if (road.blocked == true) wire["blocked"] = true;
                if (road.language is { } language) wire["language"] = language;
                if (road.languageLock == true) wire["languageLock"] = true;
                if (road.recording is { } recording) wire["recording"] = recording;
                if (road.daltalia is { } daltalia) wire["daltalia"] = daltalia;
                if (road.transferTo is { Length: > 0 } transferTo) wire["transferTo"] = transferTo.ToLowerInvariant();
                if (road.typingSound is { } typingSound) wire["typingSound"] = typingSound;
                if (road.holdMusic is { } holdMusic) wire["holdMusic"] = holdMusic.toJSON();
                if (road.backgroundAudio is { } backgroundAudio) wire["backgroundAudio"] = backgroundAudio.toJSON();
                if (road.voicemail is { } voicemail) wire["voicemail"] = voicemail;
                if (road.callbacks is { } callbacks) wire["callbacks"] = callbacks;
                return wire;
            }).ToList();
        }

        /// <summary>
        /// The wire list is built on the calling thread before dispatch, and callSounds is always
        /// sent as true. success receives the roads as the server returns them after the change.
        /// </summary>
        public static void setContactInboundRoads(string contactId, List<InboundRoadStruct> roads, Action<List<InboundRoadStruct>> success, Action failure)
        {
            var wire = inboundRoadsWire(roads);
            perform(async () =>
            {
                var result = await dataWrapper.rows("device/contact/setInboundRoads", new Dictionary<string, object?>
                {
                    ["id"] = contactId,
                    ["roads"] = wire,
                    ["callSounds"] = true,
                });
                return inboundRoads(result);
            }, success, _ => failure());
        }

        // --- Messages ------------------------------------------------------

        private static async Task<MessageStruct> insertMessageValue(MessageStruct message)
        {
            // Sends the message in its row form and returns the row the server answers with,
            // decoded; a missing or undecodable answer throws, so callers get the server's copy or
            // a failure.
            var row = await dataWrapper.rows("device/message/insert", new Dictionary<string, object?> { ["row"] = message.toRow() });
            return decodedRow(row, "MessageStruct", MessageStruct.fromRow);
        }

        /// <summary>
        /// Recognizes the already_selected error by the RequestFailed description; any other
        /// exception type gives false.
        /// </summary>
        private static bool isExistingCardSelection(Exception error)
        {
            return (error as DataWrapper.RequestFailed)?.description == "already_selected";
        }

        public static async Task ensureAssistant(AssistantStruct assistant)
        {
            await dataWrapper.rows("device/assistant/ensure", new Dictionary<string, object?> { ["row"] = assistant.toRow() });
        }

        /// <summary>
        /// Classifies a failed insert by the RequestFailed description, testing access_locked, then
        /// usage_exhausted, else other; each failure is logged with its reason before failure is
        /// called.
        /// </summary>
        public static void insertConversation(MessageStruct message, Action<MessageStruct> success, Action<MessageInsertFailure> failure)
        {
            perform(() => insertMessageValue(message), success, error =>
            {
                var reason = isAccessLocked(error) ? MessageInsertFailure.accessLocked
                    : isUsageExhausted(error) ? MessageInsertFailure.usageExhausted
                    : MessageInsertFailure.other;
                Log.print($"Error inserting message ({reason}): {error.Message}");
                failure(reason);
            });
        }

        private static bool isAccessLocked(Exception error)
        {
            return (error as DataWrapper.RequestFailed)?.description == "access_locked";
        }

        private static bool isUsageExhausted(Exception error)
        {
            return (error as DataWrapper.RequestFailed)?.description == "usage_exhausted";
        }

        /// <summary>
        /// An already_selected error is reported as alreadySelected without logging; other failures
        /// are logged and reported as failed, and a successful insert carries the server's row.
        /// </summary>
        public static void insertCardSelection(MessageStruct message, Action<CardSelectionInsertResult> completion)
        {
            perform(() => insertMessageValue(message), inserted => completion(CardSelectionInsertResult.inserted(inserted)), error =>
            {
                var result = isExistingCardSelection(error) ? CardSelectionInsertResult.alreadySelected : CardSelectionInsertResult.failed;
                if (result == CardSelectionInsertResult.failed)
                {
                    Log.print("Error inserting card selection: " + error.Message);
                }
                completion(result);
            });
        }

        /// <summary>
        /// Rechecks a stored card-selection message against the expected values. A failed request
        /// or decode gives unavailable, and no row gives absent. The first row must be a
        /// non-deleted message with role user whose trimmed card id, action id and text equal the
        /// expected ones; only message is trimmed on the caller's side, so cardId and actionId must
        /// arrive trimmed. Example: a stored " Yes " matches message "Yes".
        /// </summary>
        public static async Task<CardSelectionMessageVerification> verifyCardSelectionMessage(string id, string userId, string assistantId, string cardId, string actionId, string message)
        {
            List<MessageStruct> rows;
            try
            {
                var result = await dataWrapper.rows("device/message/byId", new Dictionary<string, object?>
                {
                    ["id"] = id,
                    ["assistantId"] = assistantId,
                });
                rows = decodedRows(result, "MessageStruct", MessageStruct.fromRow);
            }
            catch
            {
                return CardSelectionMessageVerification.unavailable;
            }
            if (rows.FirstOrDefault() is not { } row)
            {
                return CardSelectionMessageVerification.absent;
            }
            var rowCardId = row.body.interaction?.cardId?.Trim() ?? "";
            var rowActionId = row.body.interaction?.actionId?.Trim() ?? "";
            var rowMessage = row.message?.Trim() ?? "";
            if (row.role != "user" || row.deleted || rowCardId != cardId || rowActionId != actionId || rowMessage != message.Trim())
            {
                return CardSelectionMessageVerification.mismatch;
            }
            return CardSelectionMessageVerification.ready;
        }

        /// <summary>
        /// Returns the first row of device/message/latest, or null when the list is empty or the
        /// request fails.
        /// </summary>
        public static void fetchLatestMessage(string assistantId, Action<MessageStruct?> success)
        {
            perform(async () =>
            {
                var rows = await dataWrapper.rows("device/message/latest", new Dictionary<string, object?> { ["assistantId"] = assistantId });
                return decodedRows(rows, "MessageStruct", MessageStruct.fromRow).FirstOrDefault();
            }, success, _ => success(null));
        }

        /// <summary>
        /// Single-callback form: the server count is dropped and a failure arrives as an empty
        /// list.
        /// </summary>
        public static void fetchMessages(string assistantId, int pageNo, Action<List<MessageStruct>> success)
        {
            fetchMessages(assistantId, pageNo, (rows, _) => success(rows), () => success(new List<MessageStruct>()));
        }

        /// <summary>
        /// Passes the decoded page together with the raw row count of the page to success.
        /// </summary>
        public static void fetchMessages(string assistantId, int pageNo, Action<List<MessageStruct>, int> success, Action failure)
        {
            perform(async () =>
            {
                var rows = await dataWrapper.rows("device/message/page", new Dictionary<string, object?>
                {
                    ["assistantId"] = assistantId,
                    ["pageNo"] = pageNo,
                });
                return decodedRowsWithServerCount(rows, "MessageStruct", MessageStruct.fromRow);
            }, decoded => success(decoded.Item1, decoded.Item2), _ => failure());
        }

        /// <summary>
        /// Pages by the caller's offset and limit; success receives the decoded rows and the raw
        /// row count.
        /// </summary>
        public static void fetchAssistantSharedMessages(string assistantId, int offset, int limit, Action<List<AssistantSharedMessageRow>, int> success, Action failure)
        {
            perform(async () =>
            {
                var rows = await dataWrapper.rows("device/message/shared", new Dictionary<string, object?>
                {
                    ["assistantId"] = assistantId,
                    ["offset"] = offset,
                    ["limit"] = limit,
                });
                return decodedRowsWithServerCount(rows, "AssistantSharedMessageRow", AssistantSharedMessageRow.fromRow);
            }, decoded => success(decoded.Item1, decoded.Item2), _ => failure());
        }

        /// <summary>
        /// Returns at most the requested number of recent rows as decoded; a failure arrives as an
        /// empty list.
        /// </summary>
        public static void fetchRecentMessages(string assistantId, int limit, Action<List<MessageStruct>> success)
        {
            perform(async () =>
            {
                var rows = await dataWrapper.rows("device/message/recent", new Dictionary<string, object?>
                {
                    ["assistantId"] = assistantId,
                    ["limit"] = limit,
                });
                return decodedRows(rows, "MessageStruct", MessageStruct.fromRow);
            }, success, _ => success(new List<MessageStruct>()));
        }

        /// <summary>
        /// Gathers the messages of every exchange an assistant took part in. Seed messages supply
        /// exchange ids, which are de-duplicated and sorted ordinally, fixing the order of the
        /// chunk requests. Ids go out 20 per request, and each chunk is paged by offset until a
        /// page returns fewer than 200 raw rows. Pages are appended in order with no de-duplication
        /// across chunks, and any failed request fails the whole fetch.
        /// </summary>
        public static void fetchAssistantCollaborations(string assistantId, Action<List<MessageStruct>> success, Action failure)
        {
            perform(async () =>
            {
                var seeds = await dataWrapper.rows("device/message/collaborationSeeds", new Dictionary<string, object?> { ["assistantId"] = assistantId });
                var exchangeIds = decodedRows(seeds, "MessageStruct", MessageStruct.fromRow)
                    .Select(seed => seed.body.exchange?.id)
                    .OfType<string>()
                    .Distinct()
                    .Order(StringComparer.Ordinal)
                    .ToList();
                var rows = new List<MessageStruct>();
                foreach (var ids in exchangeIds.Chunk(20))
                {
                    var offset = 0;
                    while (true)
                    {
                        var result = await dataWrapper.rows("device/message/byExchangeIds", new Dictionary<string, object?>
                        {
                            ["ids"] = ids.ToList(),
                            ["offset"] = offset,
                        });
                        var (page, count) = decodedRowsWithServerCount(result, "MessageStruct", MessageStruct.fromRow);
                        rows.AddRange(page);
                        // Example: a chunk with 450 matching rows is read at offsets 0, 200 and
                        // 400, returning 200, 200 and 50; with exactly 400 rows the third request
                        // at offset 400 returns 0 and ends the loop.
                        if (count < 200)
                        {
                            break;
                        }
                        // The offset advances by the raw count, which is at least 200 at this
                        // point.
                        offset += count;
                    }
                }
                return rows;
            }, success, _ => failure());
        }

        /// <summary>
        /// success receives, in order, the total count, the first created, last created and last
        /// updated times as whole seconds since 1970, and the unread count. A failure is reported
        /// through the same success callback as zeros and nulls, so callers cannot tell it from an
        /// assistant with no messages.
        /// </summary>
        public static void fetchAssistantStats(string assistantId, Date unreadAfter, Action<int, long?, long?, long?, int> success)
        {
            perform(async () =>
            {
                var result = await dataWrapper.rows("device/message/stats", new Dictionary<string, object?>
                {
                    ["assistantId"] = assistantId,
                    ["unreadAfter"] = unreadAfter.toISOFormattedString(),
                });
                var stats = result as Dictionary<string, object> ?? throw new DataWrapper.RequestFailed("stats: undecodable");
                // The unread rows may arrive under unreadRows or unread_rows.
                var unreadRows = Structs.decodeRows(stats.GetValueOrDefault("unreadRows") ?? stats.GetValueOrDefault("unread_rows"), "MessageStruct", MessageStruct.fromRow);
                // A row is unread when Message says it countsForUnread and the later of its
                // createdAt and updatedAt is after unreadAfter. Example: a row created before
                // unreadAfter but updated after it counts.
                var unread = unreadRows.Count(raw =>
                    new Message(raw).countsForUnread && (raw.createdAt > raw.updatedAt ? raw.createdAt : raw.updatedAt) > unreadAfter);
                return (
                    stats.@int("count") ?? 0,
                    statsTimestamp(stats, "firstCreatedAt", "first_created_at"),
                    statsTimestamp(stats, "lastCreatedAt", "last_created_at"),
                    statsTimestamp(stats, "lastUpdatedAt", "last_updated_at"),
                    unread);
            }, result => success(result.Item1, result.Item2, result.Item3, result.Item4, result.Item5),
            _ => success(0, null, null, null, 0));
        }

        /// <summary>
        /// Reads the camel key first and the snake key only when the camel one yields no string; a
        /// present but unparseable camel value gives null without trying the snake key. The long
        /// cast drops the fraction, so 1700000000.9 becomes 1700000000.
        /// </summary>
        private static long? statsTimestamp(Dictionary<string, object> stats, string camel, string snake)
        {
            if ((stats.@string(camel) ?? stats.@string(snake)) is not { } text || Date.fromISOFormatted(text) is not { } date)
            {
                return null;
            }
            return (long)date.timeIntervalSince1970;
        }

        // --- Cards, todos, schedules ---------------------------------------

        public static void fetchCards(Action<List<CardStruct>> success)
        {
            // Fetched in one request without paging; when both attempts fail, the caller gets an
            // empty list.
            loadInitial(async () =>
                decodedRows(await dataWrapper.rows("device/card/all"), "CardStruct", CardStruct.fromRow), success);
        }

        /// <summary>
        /// Fire-and-forget: no callbacks are passed, so the outcome of the delete is not reported.
        /// </summary>
        public static void deleteCard(string id)
        {
            perform<object>(() => dataWrapper.rows("device/card/delete", new Dictionary<string, object?> { ["id"] = id }), null, null);
        }

        public static void fetchTodos(Action<List<TodoStruct>> success)
        {
            // Same single-request initial load as fetchCards.
            loadInitial(async () =>
                decodedRows(await dataWrapper.rows("device/todo/all"), "TodoStruct", TodoStruct.fromRow), success);
        }

        public static void fetchSchedules(int pageNo, Action<List<ScheduleStruct>> success)
        {
            // One schedule page per call through loadInitial; a double failure gives an empty
            // list.
            loadInitial(async () =>
            {
                var rows = await dataWrapper.rows("device/schedule/page", new Dictionary<string, object?> { ["pageNo"] = pageNo });
                return decodedRows(rows, "ScheduleStruct", ScheduleStruct.fromRow);
            }, success);
        }

        public static void deleteSchedule(string callId, Action success, Action failure)
        {
            // The callId argument is sent as the schedule id; errors are logged before failure
            // runs.
            perform<object>(
                () => dataWrapper.rows("device/schedule/delete", new Dictionary<string, object?> { ["id"] = callId }),
                _ => success(),
                error =>
                {
                    Log.print("Error deleting schedule: " + error.Message);
                    failure();
                });
        }

        public static void deleteAllWebMonitorSchedules(Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/schedule/deleteWebMonitors"), success, failure);
        }

        // --- Assistants ----------------------------------------------------

        private static List<Assistant> assistantsWithLastMessage(object? rows)
        {
            // The same rows are decoded twice, as assistants and as the recent messages embedded
            // under each row's message key.
            var raws = decodedRows(rows, "AssistantStruct", AssistantStruct.fromRow);
            var embedded = Structs.decodeRows(rows, "EmbeddedLastMessage", EmbeddedLastMessage.fromRow);
            var lastByAssistant = new Dictionary<string, EmbeddedLastMessage.Row>();
            foreach (var entry in embedded)
            {
                // The first showable entry in the embedded list becomes the preview, so the list
                // order from the server decides which message is shown; assistants with none get a
                // null message and date. A repeated assistant id keeps the later entry.
                if (entry.message.FirstOrDefault(row => row.isShowable) is { } last)
                {
                    lastByAssistant[entry.id] = last;
                }
            }
            return raws.Select(raw => new Assistant(
                raw,
                lastByAssistant.GetValueOrDefault(raw.id)?.message,
                lastByAssistant.GetValueOrDefault(raw.id)?.createdAt)).ToList();
        }

        public static void fetchAssistants(int pageNo, Action<List<Assistant>> success)
        {
            // One assistant page per call through loadInitial, with previews built from the
            // embedded messages.
            loadInitial(async () =>
                assistantsWithLastMessage(await dataWrapper.rows("device/assistant/page", new Dictionary<string, object?> { ["pageNo"] = pageNo })),
                success);
        }

        public static void fetchAssistant(string id, Action<Assistant?> success)
        {
            perform(async () =>
            {
                var row = await dataWrapper.rows("device/assistant/byId", new Dictionary<string, object?> { ["id"] = id });
                // A single assistant is built without a last-message preview; any failure gives
                // null.
                return new Assistant(decodedRow(row, "AssistantStruct", AssistantStruct.fromRow), null, null);
            }, success, _ => success(null));
        }

        public static void fetchArchivedAssistants(Action<List<Assistant>> success)
        {
            // Archived assistants come with previews like the paged list; a failure gives an empty
            // list.
            perform(async () =>
                assistantsWithLastMessage(await dataWrapper.rows("device/assistant/archived")),
                success, _ => success(new List<Assistant>()));
        }

        public static async Task releaseReceptionist(string ifPointingAt)
        {
            await dataWrapper.rows("device/user/releaseReceptionist", new Dictionary<string, object?> { ["assistantId"] = ifPointingAt });
        }

        public static async Task setReceptionist(string assistantId)
        {
            await dataWrapper.rows("device/user/setReceptionist", new Dictionary<string, object?> { ["assistantId"] = assistantId });
        }

        /// <summary>
        /// Builds the complete row on the device with a new random id and the current user, and
        /// returns the assistant decoded from the server's answer. The last entry of customAvatars
        /// becomes customAvatar; an empty list is stored as null and leaves customAvatar null too.
        /// </summary>
        public static async Task<Assistant> createAssistant(string name, string? avatar, List<string> customAvatars, string? instructions, string voiceId, string? proactivity = null, string? topic = null)
        {
            var now = new Date();
            var body = new AssistantBody
            {
                avatar = avatar,
                instructions = instructions,
                customAvatar = customAvatars.LastOrDefault(),
                customAvatars = customAvatars.Count == 0 ? null : customAvatars,
                proactivity = proactivity,
                topic = topic,
            };
            var row = new Dictionary<string, object?>
            {
                ["id"] = StringAcheron.uuid(),
                ["user_id"] = Observers.user.userId,
                ["voice_id"] = voiceId,
                ["name"] = name,
                ["last_read_at"] = now,
                ["archived"] = false,
                ["deleted"] = false,
                ["body"] = body.toJSON(),
                ["updated_at"] = now,
            };
            var result = await dataWrapper.rows("device/assistant/create", new Dictionary<string, object?> { ["row"] = row });
            return new Assistant(decodedRow(result, "AssistantStruct", AssistantStruct.fromRow), null, null);
        }

        /// <summary>
        /// Two requests in order: the column update with name, timestamp and, when given, the
        /// lowercased voice id, then the avatar body write. The avatar is written even when null,
        /// so null is sent for it; if the second request fails, the name change is already stored.
        /// </summary>
        public static async Task updateAssistantIdentity(string id, string name, string? avatar, string? voiceId)
        {
            var fields = new Dictionary<string, object?>
            {
                ["name"] = name,
                ["updated_at"] = new Date().toISOFormattedString(),
            };
            if (voiceId is not null)
            {
                fields["voice_id"] = voiceId.ToLowerInvariant();
            }
            await updateAssistant(id, fields);
            await assistantBodySet(id, new List<string> { "avatar" }, avatar);
        }

        /// <summary>
        /// Sends a column patch holding exactly the keys in fields, keyed by the assistant id.
        /// </summary>
        private static async Task updateAssistant(string id, Dictionary<string, object?> fields)
        {
            await dataWrapper.rows("device/assistant/update", new Dictionary<string, object?>
            {
                ["id"] = id,
                ["fields"] = fields,
            });
        }

        /// <summary>
        /// Assistant counterpart of userBodySet: writes value at path inside the body of the
        /// assistant with the given id.
        /// </summary>
        private static async Task assistantBodySet(string assistantId, List<string> path, object? value)
        {
            await dataWrapper.rows("device/assistant/bodySet", new Dictionary<string, object?>
            {
                ["id"] = assistantId,
                ["path"] = path,
                ["value"] = value,
            });
        }

        public static Task setAssistantPinned(string id, bool pinned)
        {
            return assistantBodySet(id, new List<string> { "isPinned" }, pinned);
        }

        public static Task setAssistantHidden(string id, bool hidden)
        {
            // Hiding sends true; unhiding sends null rather than false.
            return assistantBodySet(id, new List<string> { "isHidden" }, hidden ? true : null);
        }

        public static Task setAssistantMarkedUnread(string id, bool markedUnread)
        {
            // Same true-or-null encoding as setAssistantHidden.
            return assistantBodySet(id, new List<string> { "isMarkedUnread" }, markedUnread ? true : null);
        }

        public static Task setAssistantFolder(string id, string? folderId)
        {
            return assistantBodySet(id, new List<string> { "folderId" }, folderId);
        }

        public static async Task setAssistantFolderName(string id, string name)
        {
            // The id parameter is sent as folderId.
            await dataWrapper.rows("device/assistant/setFolderName", new Dictionary<string, object?>
            {
                ["folderId"] = id,
                ["name"] = name,
            });
        }

        public static Task setAssistantMemory(string id, string longTerm)
        {
            // Same memory encoding as the user and contact memory setters.
            return assistantBodySet(id, new List<string> { "memory" }, memoryJSON(longTerm));
        }

        /// <summary>
        /// Pushes an edited AssistantStruct as a sequence of requests: a column patch with the
        /// non-null name and voice id, then four body writes in which a null avatar, custom avatar,
        /// avatar list or instructions is sent as an empty value, then topic and proactivity only
        /// when set, so a null there sends no write. The requests run one after another and the
        /// first failure propagates to the caller, leaving earlier writes in place.
        /// </summary>
        public static async Task updateAssistant(AssistantStruct raw)
        {
            var fields = new Dictionary<string, object?>();
            if (raw.name is { } name)
            {
                fields["name"] = name;
            }
            if (raw.voiceId is { } voiceId)
            {
                fields["voice_id"] = voiceId;
            }
            await updateAssistant(raw.id, fields);
            await assistantBodySet(raw.id, new List<string> { "avatar" }, raw.body.avatar ?? "");
            await assistantBodySet(raw.id, new List<string> { "customAvatar" }, raw.body.customAvatar ?? "");
            await assistantBodySet(raw.id, new List<string> { "customAvatars" }, raw.body.customAvatars ?? new List<string>());
            await assistantBodySet(raw.id, new List<string> { "instructions" }, raw.body.instructions ?? "");
            if (raw.body.topic is { } topic)
            {
                await assistantBodySet(raw.id, new List<string> { "topic" }, topic);
            }
            if (raw.body.proactivity is { } proactivity)
            {
                await assistantBodySet(raw.id, new List<string> { "proactivity" }, proactivity);
            }
        }

        public static void markAssistantAsRead(string id, Date at)
        {
            // Fire-and-forget column update of last_read_at as an ISO string; the outcome is not
            // reported.
            perform(() => updateAssistant(id, new Dictionary<string, object?> { ["last_read_at"] = at.toISOFormattedString() }), null, null);
        }

        public static Task setAssistantArchived(string id, bool archived)
        {
            // Archiving is a column update, unlike the body flags above.
            return updateAssistant(id, new Dictionary<string, object?> { ["archived"] = archived });
        }

        public static void deleteAssistant(string id, Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/assistant/delete", new Dictionary<string, object?> { ["id"] = id }), success, failure);
        }

        public static void archiveAllChats(Action? success, Action? failure)
        {
            perform(() => dataWrapper.rows("device/assistant/archiveAll"), success, failure);
        }

        // --- Voices --------------------------------------------------------

        public static void fetchVoices(int pageNo, Action<List<VoiceStruct>> success)
        {
            loadInitial(async () =>
            {
                // One voice page per call through loadInitial; a double failure gives an empty
                // list.
                var rows = await dataWrapper.rows("device/voice/page", new Dictionary<string, object?> { ["pageNo"] = pageNo });
                return decodedRows(rows, "VoiceStruct", VoiceStruct.fromRow);
            }, success);
        }

        public static void fetchAllVoiceClones(Action<List<VoiceStruct>> success)
        {
            // All clones in one request; a failure gives an empty list.
            perform(async () =>
                decodedRows(await dataWrapper.rows("device/voice/clones"), "VoiceStruct", VoiceStruct.fromRow),
                success, _ => success(new List<VoiceStruct>()));
        }

        public static void deleteVoiceClone(string id, string replacementVoiceId, Action? success, Action? failure)
        {
            // Assistants using the clone are moved to the replacement voice before the clone is
            // deleted; if that repoint request fails, the delete is not sent and failure is
            // called.
            perform(async () =>
            {
                await dataWrapper.rows("device/assistant/repointVoice", new Dictionary<string, object?>
                {
                    ["fromVoiceId"] = id,
                    ["toVoiceId"] = replacementVoiceId,
                });
                await dataWrapper.rows("device/voice/delete", new Dictionary<string, object?> { ["id"] = id });
            }, success, failure);
        }

        // --- Credentials vault ---------------------------------------------

        /// <summary>
        /// Returns the readable vault items and the number of items that
        /// could not be opened on this device.
        /// </summary>
        public static async Task<(List<VaultItem>, int)> fetchVault()
        {
            var rows = decodedRows(await dataWrapper.rows("device/vault/all"), "VaultStruct", VaultStruct.fromRow);
            var items = new List<VaultItem>();
            var unreadable = 0;
            foreach (var row in rows)
            {
                // Rows without ciphertext are skipped and not counted as unreadable.
                if (string.IsNullOrEmpty(row.cyphertext))
                {
                    continue;
                }
                VaultEntry? entry;
                try
                {
                    entry = VaultCrypto.open(row.cyphertext);
                }
                catch
                {
                    entry = null;
                }
                // A throw from VaultCrypto.open and a null result both count as unreadable.
                if (entry is not null)
                {
                    items.Add(new VaultItem(row.id, row.name, entry, row.updatedAt, row.body.rank, row.createdAt));
                }
                else
                {
                    unreadable++;
                }
            }
            return (items, unreadable);
        }

        /// <summary>
        /// After a login is saved or changed, hides each open vault login card the login now
        /// satisfies and tells each affected assistant once. A card matches when it names no
        /// sign-in origin or its sign-in origin is among the entry's origins. Passing notified
        /// marks that assistant as already told, so its cards are hidden without a second message.
        /// Example: two matching cards of assistant A and one of B hide three cards and send one
        /// notice each to A and B.
        /// </summary>
        public static void settleVaultCards(string name, VaultEntry entry, string? notified = null)
        {
            if (entry.kind != VaultEntryKind.login || !entry.isValid)
            {
                return;
            }
            var origins = VaultSites.signInOrigins(entry.origin, entry.signInOrigins);
            var notifiedAssistants = new HashSet<string>();
            if (notified is not null)
            {
                notifiedAssistants.Add(notified);
            }
            foreach (var (assistantId, cardId, siteName, label, signIn) in Observers.messages.openVaultLoginCards(name, entry.origin))
            {
                if (signIn is null || origins.Contains(signIn))
                {
                    Observers.messages.hideVaultCard(cardId, assistantId);
                    if (notifiedAssistants.Add(assistantId))
                    {
                        notifyCredentialSaved(siteName, label, assistantId, cardId);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a sign-in origin to a stored login and finishes the card that asked for it. Returns
        /// false without writing when the row holds no readable valid login or signIn is the site's
        /// own origin. The origin is set to the site's, and signIn moves to the end of the list,
        /// keeping the last four: [a, b, c, d] plus b gives [a, c, d, b], plus e gives [b, c, d,
        /// e].
        /// </summary>
        public static async Task<bool> allowSignIn(VaultRow row, VaultSite site, string signIn, string cardId, string assistantId)
        {
            if (row.entry is not { } current || current.kind != VaultEntryKind.login || !current.isValid || signIn == site.origin)
            {
                return false;
            }
            var entry = current with
            {
                origin = site.origin,
                signInOrigins = current.signInOrigins.Where(origin => origin != signIn).Append(signIn).TakeLast(4).ToList(),
            };
            await updateVaultItem(row.id, row.name, entry);
            // After the update the card is hidden and its assistant told, then settleVaultCards
            // clears other cards the new origin satisfies without telling that assistant again.
            Observers.messages.hideVaultCard(cardId, assistantId);
            notifyCredentialSaved(site.name, site.label, assistantId, cardId);
            settleVaultCards(row.name, entry, assistantId);
            return true;
        }

        /// <summary>
        /// Allows an identity-provider sign-in without asking the user. The card id goes into
        /// autoAllowedCards before any request, so each card is tried at most once per process,
        /// even when the attempt fails. As an async void method no caller can await it, so errors
        /// are caught and logged here.
        /// </summary>
        public static async void autoAllowSignIn(string name, string signIn, string cardId, string assistantId)
        {
            if (!VaultSites.identityProviderOrigins.Contains(signIn) || !autoAllowedCards.Add(cardId))
            {
                return;
            }
            try
            {
                if (await fetchVaultRow(name) is not { } row || VaultBodyVaultSites.resolved(row.body, row.name) is not { } site)
                {
                    return;
                }
                await allowSignIn(row, site, signIn, cardId, assistantId);
            }
            catch (Exception)
            {
                Log.print("⚠\uFE0F vault: automatic sign-in allow failed for " + name);
            }
        }

        /// <summary>
        /// Sends a system message through the AI message endpoint telling the assistant that a
        /// sign-in was saved and the waiting browser task should resume. The device, display and
        /// user fields go with it, and dismiss_vault_card_id is added only for a non-empty card id.
        /// Only a failure is logged; success does nothing.
        /// </summary>
        public static void notifyCredentialSaved(string name, string label, string assistantId, string? cardId = null)
        {
            var @params = new Dictionary<string, object?>
            {
                ["assistant_id"] = assistantId,
                ["device_id"] = deviceId,
                ["content"] = $"[System] The user just saved their {label} sign-in (vault entry \"{name}\"). "
                    + "They are WAITING on the request that triggered this. Resume the same browser task now: call "
                    + $"browse with action start (do not set new_task) for site \"{name}\", task: \"The login for {label} is saved. Continue this same task from the page you are on and finish it.\" "
                    + "If several browser tasks are open, pass the task_id of the one waiting on " + label
                    + ". Do not stay silent — if it fails, tell them what happened. Never ask for the password.",
                ["supports_chat_cards"] = true,
                ["browser_display"] = browserDisplay,
                ["skip_inflight"] = true,
                ["skip_running_context"] = true,
                ["user_name"] = Observers.user.name,
                ["phoneNumber"] = Observers.user.phoneNumber,
                ["language"] = Observers.user.user_language,
                ["timezone"] = TimeZoneInfo.Local.identifier,
            };
            if (!string.IsNullOrEmpty(cardId))
            {
                @params["dismiss_vault_card_id"] = cardId;
            }
            message(@params, () => { }, () => Log.print("⚠\uFE0F vault: credential-saved callback failed for " + name));
        }

        /// <summary>
        /// Same request shape as notifyCredentialSaved, with a fixed payment-card instruction.
        /// </summary>
        public static void notifyPaymentCardSaved(string assistantId, string? cardId = null)
        {
            var @params = new Dictionary<string, object?>
            {
                ["assistant_id"] = assistantId,
                ["device_id"] = deviceId,
                ["content"] = "[System] The user just saved a payment card in the Credentials Vault. They are WAITING on checkout. Resume the same browser task now: call browse with action start (do not set new_task), task: \"A payment card is saved. Continue this same task from the checkout page and pay with the saved card.\" If several browser tasks are open, pass the task_id of the one whose status is Card needed. Do not stay silent. Never ask for the card number, expiry, or security code.",
                ["supports_chat_cards"] = true,
                ["browser_display"] = browserDisplay,
                ["skip_inflight"] = true,
                ["skip_running_context"] = true,
                ["user_name"] = Observers.user.name,
                ["phoneNumber"] = Observers.user.phoneNumber,
                ["language"] = Observers.user.user_language,
                ["timezone"] = TimeZoneInfo.Local.identifier,
            };
            if (!string.IsNullOrEmpty(cardId))
            {
                @params["dismiss_vault_card_id"] = cardId;
            }
            message(@params, () => { }, () => Log.print("⚠\uFE0F vault: payment-card callback failed"));
        }

        public static void notifyVaultItemSaved(VaultEntryKind kind, string assistantId, string? cardId = null)
        {
            // Names the kind in plain words for the instruction; kinds without a phrase fall back
            // to their raw value.
            var what = kind switch
            {
                VaultEntryKind.identity => "identity details",
                VaultEntryKind.bankAccount => "bank account",
                VaultEntryKind.driversLicense => "driver's license",
                VaultEntryKind.passport => "passport",
                VaultEntryKind.socialSecurityNumber => "Social Security number",
                _ => kind.rawValue,
            };
            var @params = new Dictionary<string, object?>
            {
                ["assistant_id"] = assistantId,
                ["device_id"] = deviceId,
                ["content"] = "[System] The user just saved their " + what
                    + " in the Credentials Vault. They are WAITING on the form that asked for it. Resume the same browser task now: call browse with action start (do not set new_task), task: \"Their "
                    + what
                    + " is saved. Continue this same task from the page you are on and fill it in with fill_credential.\" If several browser tasks are open, pass the task_id of the one waiting on it. Do not stay silent. Never ask for the details themselves.",
                ["supports_chat_cards"] = true,
                ["browser_display"] = browserDisplay,
                ["skip_inflight"] = true,
                ["skip_running_context"] = true,
                ["user_name"] = Observers.user.name,
                ["phoneNumber"] = Observers.user.phoneNumber,
                ["language"] = Observers.user.user_language,
                ["timezone"] = TimeZoneInfo.Local.identifier,
            };
            if (!string.IsNullOrEmpty(cardId))
            {
                @params["dismiss_vault_card_id"] = cardId;
            }
            message(@params, () => { }, () => Log.print("⚠\uFE0F vault: vault-item callback failed"));
        }

        /// <summary>
        /// Asks the assistant to open a setup-step conversation. Only the pronunciation and people
        /// steps are handled; any other step returns without a request. Unlike the vault
        /// notifications, no device id, chat-card or browser fields are sent.
        /// </summary>
        public static void startSetupConversation(string step, string assistantId)
        {
            string instruction;
            switch (step)
            {
                case "pronunciation":
                    instruction = "The user tapped the Home setup step \"Name pronunciation\" and is now in chat waiting for you to start. Open with one or two plain-text sentences: this step makes sure you say their name and the names of the people they talk to most correctly on calls, and they should correct any name you get wrong. Then say those names aloud, once, inside a single <audio> tag so they can hear how you pronounce them. Save every correction with set_pronunciation. When the user confirms the pronunciations are right, or has no corrections, call mark_setup_step with step \"pronunciation\" immediately — a confirmation completes this step.";
                    break;
                case "people":
                    instruction = "The user tapped the Home setup step \"Your important people\" and is now in chat waiting for you to start. Open with one or two plain-text sentences: this step teaches you who matters to them and how to handle their calls, and ask who their friends and family are, when a call should be transferred to them, who you should speak with differently, and who to block. Save whatever they tell you to those contacts' memories. Then, in the same turn, call mark_setup_step with step \"people\" — the step is complete once you have saved what they gave you, even if it was only relationships; do not wait for transfer or block rules they did not offer. Tell them they can add more any time.";
                    break;
                default:
                    return;
            }
            message(new Dictionary<string, object?>
            {
                ["assistant_id"] = assistantId,
                ["content"] = "[System] " + instruction + " Go first, briefly, in your own words.",
                ["skip_inflight"] = true,
                ["user_name"] = Observers.user.name,
                ["phoneNumber"] = Observers.user.phoneNumber,
                ["language"] = Observers.user.user_language,
                ["timezone"] = TimeZoneInfo.Local.identifier,
            }, () => { }, () => Log.print("⚠\uFE0F setup: could not start the " + step + " conversation"));
        }

        /// <summary>
        /// The user's own vault row by name. Sign-in details missing from it
        /// are taken from the shared site definition when both point at the
        /// same origin.
        /// </summary>
        public static async Task<VaultRow?> fetchVaultRow(string name)
        {
            var result = await dataWrapper.rows("device/vault/byName", new Dictionary<string, object?> { ["name"] = name });
            var rows = decodedRows(result, "VaultStruct", VaultStruct.fromRow);
            // Only a row owned by the signed-in user counts; a shared row alone gives null.
            if (rows.FirstOrDefault(candidate => candidate.userId == Observers.user.userId) is not { } own)
            {
                return null;
            }
            // The shared site definition is the row with no user id.
            var shared = rows.FirstOrDefault(candidate => candidate.userId == null);
            // with {} makes a shallow copy, so filling fields below leaves own.body unchanged.
            var body = own.body with { };
            // Both origins must parse as absolute URIs and match after canonicalOrigin, and only
            // fields still null on the user's body are filled.
            if (shared?.body is { } sharedBody
                && Uri.TryCreate(body.origin, UriKind.Absolute, out var ownOrigin)
                && Uri.TryCreate(sharedBody.origin, UriKind.Absolute, out var sharedOrigin)
                && VaultSites.canonicalOrigin(ownOrigin) == VaultSites.canonicalOrigin(sharedOrigin))
            {
                body.loginUrl ??= sharedBody.loginUrl;
                body.allowedOrigins ??= sharedBody.allowedOrigins;
            }
            // A missing ciphertext or a failed open leaves entry null while the row is still
            // returned.
            VaultEntry? entry = null;
            if (own.cyphertext is { } cyphertext)
            {
                try
                {
                    entry = VaultCrypto.open(cyphertext);
                }
                catch
                {
                }
            }
            return new VaultRow(own.id, own.name, body, entry);
        }

        /// <summary>
        /// The id is created before sealing because sealVaultItem binds the ciphertext to it; the
        /// row is inserted with the ciphertext and, for a login with an origin, a site body.
        /// Returns the new id.
        /// </summary>
        public static async Task<string> createVaultItem(string name, VaultEntry entry)
        {
            var id = StringAcheron.uuid();
            var cyphertext = await sealVaultItem(entry, id);
            var row = new Dictionary<string, object?>
            {
                ["id"] = id,
                ["user_id"] = Observers.user.userId,
                ["name"] = name,
                ["cyphertext"] = cyphertext,
            };
            if (siteDefinition(name, entry, null) is { } body)
            {
                row["body"] = body.toJSON();
            }
            row["updated_at"] = new Date();
            await dataWrapper.rows("device/vault/insert", new Dictionary<string, object?> { ["row"] = row });
            return id;
        }

        private static VaultBody? siteDefinition(string name, VaultEntry entry, VaultBody? prior)
        {
            if (entry.kind != VaultEntryKind.login || entry.origin.Length == 0)
            {
                return null;
            }
            var body = prior is not null ? prior with { } : new VaultBody();
            if (body.origin != entry.origin)
            {
                body.origin = entry.origin;
                body.loginUrl = null;
                body.allowedOrigins = null;
            }
            if (string.IsNullOrEmpty(body.label))
            {
                var host = Uri.TryCreate(entry.origin, UriKind.Absolute, out var url) ? url.Host : null;
                body.label = host == null ? name : host.StartsWith("www.", StringComparison.Ordinal) ? host.Substring(4) : host;
            }
            return body;
        }

        /// <summary>
        /// Reseals the entry under the same id and patches name, ciphertext and timestamp. For a
        /// login with an origin the stored body is read first so siteDefinition can keep its label
        /// and fields; other kinds send no body key.
        /// </summary>
        public static async Task updateVaultItem(string id, string name, VaultEntry entry)
        {
            var cyphertext = await sealVaultItem(entry, id);
            var patch = new Dictionary<string, object?>
            {
                ["name"] = name,
                ["cyphertext"] = cyphertext,
                ["updated_at"] = new Date().toISOFormattedString(),
            };
            if (entry.kind == VaultEntryKind.login && entry.origin.Length > 0)
            {
                var stored = await dataWrapper.rows("device/vault/bodyById", new Dictionary<string, object?> { ["id"] = id }) as Dictionary<string, object>;
                var prior = stored?.map("body") is { } priorBody ? VaultBody.fromJSON(priorBody) : null;
                if (siteDefinition(name, entry, prior) is { } body)
                {
                    patch["body"] = body.toJSON();
                }
            }
            await dataWrapper.rows("device/vault/update", new Dictionary<string, object?>
            {
                ["id"] = id,
                ["patch"] = patch,
            });
        }

        /// <summary>
        /// Read-modify-write of the body: a missing body starts from a new VaultBody, no request is
        /// sent when the rank already matches, and otherwise the whole body goes back in the patch.
        /// </summary>
        public static async Task setVaultRank(string id, int rank)
        {
            var stored = await dataWrapper.rows("device/vault/bodyById", new Dictionary<string, object?> { ["id"] = id }) as Dictionary<string, object>;
            var body = stored?.map("body") is { } json ? VaultBody.fromJSON(json) : new VaultBody();
            if (body.rank == rank)
            {
                return;
            }
            body.rank = rank;
            await dataWrapper.rows("device/vault/update", new Dictionary<string, object?>
            {
                ["id"] = id,
                ["patch"] = new Dictionary<string, object?> { ["body"] = body.toJSON() },
            });
        }

        /// <summary>
        /// Always makes the device copy with VaultCrypto.seal. When the enclave service is
        /// configured, the entry's JSON is also sealed for the enclave recipient key with the user
        /// id, item id and device copy: a login with an origin also binds the origin, a credit card
        /// uses sealCard, another browser kind sealItem. The first matching branch wins, and
        /// otherwise the device copy alone is returned.
        /// </summary>
        private static async Task<string> sealVaultItem(VaultEntry entry, string id)
        {
            if (entry.kind == VaultEntryKind.login && entry.origin.Length > 0)
            {
                // Sign-in origins are normalized before either copy is made, so both hold the same
                // list.
                entry = entry with { signInOrigins = VaultSites.signInOrigins(entry.origin, entry.signInOrigins) };
            }
            var deviceCopy = VaultCrypto.seal(entry);
            if (entry.kind == VaultEntryKind.login && VaultEnclaveService.isConfigured && entry.origin.Length > 0)
            {
                var recipient = await VaultEnclaveService.recipientKey();
                return VaultEnclaveSeal.seal(Encoding.UTF8.GetBytes(StringAcheron.toJSON<object>(entry.toJSON(), false)), recipient, Observers.user.userId, id, entry.origin, deviceCopy);
            }
            if (entry.kind == VaultEntryKind.creditCard && VaultEnclaveService.isConfigured)
            {
                var recipient = await VaultEnclaveService.recipientKey();
                return VaultEnclaveSeal.sealCard(Encoding.UTF8.GetBytes(StringAcheron.toJSON<object>(entry.toJSON(), false)), recipient, Observers.user.userId, id, deviceCopy);
            }
            if (entry.kind.forBrowser && VaultEnclaveService.isConfigured)
            {
                var recipient = await VaultEnclaveService.recipientKey();
                return VaultEnclaveSeal.sealItem(Encoding.UTF8.GetBytes(StringAcheron.toJSON<object>(entry.toJSON(), false)), recipient, Observers.user.userId, id, deviceCopy);
            }
            return deviceCopy;
        }

        /// <summary>
        /// Replaces only the ciphertext of a row; resealVault stores its results through it.
        /// </summary>
        public static async Task storeEnclaveCredential(string id, string cyphertext)
        {
            await dataWrapper.rows("device/vault/setCyphertext", new Dictionary<string, object?>
            {
                ["id"] = id,
                ["cyphertext"] = cyphertext,
            });
        }

        /// <summary>
        /// Re-encrypts every stored item from key from to key to. Rows without ciphertext, rows
        /// whose reseal returns null and rows whose reseal throws are skipped; a failed store
        /// request propagates and stops the loop, leaving later rows untouched.
        /// </summary>
        public static async Task resealVault(byte[] from, byte[] to)
        {
            var rows = await dataWrapper.rows("device/vault/all");
            foreach (var row in decodedRows(rows, "VaultStruct", VaultStruct.fromRow))
            {
                string? resealed;
                try
                {
                    resealed = row.cyphertext is { } cyphertext ? VaultCrypto.reseal(cyphertext, from, to) : null;
                }
                catch (Exception)
                {
                    continue;
                }
                if (resealed is not null)
                {
                    await storeEnclaveCredential(row.id, resealed);
                }
            }
        }

        public static async Task claimVaultKey(string keyId)
        {
            await dataWrapper.rows("device/vault/claimKey", new Dictionary<string, object?> { ["keyId"] = keyId });
        }

        public static async Task grantVaultKey(string deviceId, string keyId, string box)
        {
            await dataWrapper.rows("device/vault/grantKey", new Dictionary<string, object?>
            {
                ["deviceId"] = deviceId,
                ["keyId"] = keyId,
                ["box"] = box,
            });
        }

        public static async Task deleteVaultItem(string id)
        {
            await dataWrapper.rows("device/vault/delete", new Dictionary<string, object?> { ["id"] = id });
        }

        // --- Delta sync ----------------------------------------------------

        private static List<T> decodeDelta<T>(
            Dictionary<string, object> changes, string key, Func<Dictionary<string, object>, T?> decode)
            where T : class
        {
            // The key doubles as the decode label; a missing key passes null to
            // Structs.decodeRows.
            return Structs.decodeRows(changes.GetValueOrDefault(key), key, decode);
        }

        public static void delta(Date since, Action<Delta> success, Action failure)
        {
            syncData(since, attributes =>
            {
                DispatchQueue.main.@async(() =>
                {
                    var dataChanges = attributes.map("changes");
                    if (dataChanges is null || attributes.date("serverTime") is not { } dataServerTime)
                    {
                        failure();
                        return;
                    }
                    var dataDelta = new Delta(dataServerTime);
                    dataDelta.assistants = decodeDelta(dataChanges, "threads", AssistantStruct.fromRow).Select(raw => new Assistant(raw, null, null)).ToList();
                    dataDelta.calls = decodeDelta(dataChanges, "calls", ConversationStruct.fromRow).Select(raw => new Call(raw, false)).ToList();
                    dataDelta.schedules = decodeDelta(dataChanges, "schedule", ScheduleStruct.fromRow).Select(raw => new Schedule(raw)).ToList();
                    dataDelta.messages = decodeDelta(dataChanges, "conversations", MessageStruct.fromRow).Select(raw => new Message(raw)).ToList();
                    dataDelta.contacts = decodeDelta(dataChanges, "contactInfo", ContactStruct.fromRow).Select(raw => new Contact(raw)).ToList();
                    dataDelta.voices = decodeDelta(dataChanges, "voice_clones", VoiceStruct.fromRow).Select(raw => new Voice(raw)).ToList();
                    // userInfo is decoded twice, as in fetchUsers; the last probe's devices and
                    // vault key id are copied onto every user in the delta.
                    var dataUserProbe = decodeDelta(dataChanges, "userInfo", UserDeviceProbe.fromRow).LastOrDefault();
                    dataDelta.users = decodeDelta(dataChanges, "userInfo", UserStruct.fromRow).Select(raw => new User(new DaltaliaUser(raw)
                    {
                        devices = dataUserProbe?.devices ?? Array.Empty<AccountDevice>(),
                        primaryDeviceId = dataUserProbe?.primaryDeviceId,
                        vaultKeyId = dataUserProbe?.vaultKeyId,
                    })).ToList();
                    dataDelta.serverCards = decodeDelta(dataChanges, "cards", CardStruct.fromRow).Select(raw => new ServerCard(raw)).ToList();
                    dataDelta.userTodos = decodeDelta(dataChanges, "todos", TodoStruct.fromRow).Select(raw => new TodoItem(raw)).ToList();
                    dataDelta.deletions = decodeDelta(dataChanges, "deleted", DaltaliaDeleted.fromRow);
                    dataDelta.todos = decodeDelta(dataChanges, "todo", DirectiveStruct.fromRow);
                    success(dataDelta);
                });
            }, _ => DispatchQueue.main.@async(failure));
        }

        /// <summary>
        /// Sent as browser_display with the vault notifications and reactions.
        /// </summary>
        public static string browserDisplay => "desktop";

        /// <summary>
        /// Loaded once per process, then served from _deviceId.
        /// </summary>
        public static string deviceId => _deviceId ??= loadDeviceId();

        /// <summary>
        /// Reuses the id saved under deviceId in the device defaults suite, or creates a UUID and
        /// saves it, so the id stays the same across launches.
        /// </summary>
        private static string loadDeviceId()
        {
            var defaults = new UserDefaults("device");
            if (defaults.@string("deviceId") is { } existing)
            {
                return existing;
            }
            var created = StringAcheron.uuid();
            defaults.@set(created, "deviceId");
            return created;
        }

        /// <summary>
        /// The machine's host name, sent as device_name by syncPermissions.
        /// </summary>
        public static string deviceName => Dns.GetHostName();

        // --- Signed media URLs ---------------------------------------------

        private sealed record CachedMediaURL(Uri url, Date fetchedAt);

        /// <summary>
        /// Returns a cached URL only while it is younger than mediaURLCacheTTL; an expired entry
        /// stays in the dictionary but reads as missing.
        /// </summary>
        private static Uri? cachedSignedURL(string path)
        {
            lock (mediaURLCacheLock)
            {
                if (!mediaURLCache.TryGetValue(path, out var cached)) return null;
                if (new Date().timeIntervalSince(cached.fetchedAt) >= mediaURLCacheTTL) return null;
                return cached.url;
            }
        }

        /// <summary>
        /// Ends an in-flight signing: a non-null URL is cached with the current time, the waiters
        /// for the path are removed under the lock, and each is called after the lock is released,
        /// so waiter code never runs while it is held. A null URL reaches every waiter and caches
        /// nothing, so the next request signs again.
        /// </summary>
        private static void finishSigning(string path, Uri? url)
        {
            List<Action<Uri?>> waiters;
            lock (mediaURLCacheLock)
            {
                if (url is not null) mediaURLCache[path] = new CachedMediaURL(url, new Date());
                mediaURLWaiters.Remove(path, out var existing);
                waiters = existing ?? new List<Action<Uri?>>();
            }
            foreach (var waiter in waiters) waiter(url);
        }

        /// <summary>
        /// 23 hours in seconds, 82800; a URL signed at 10:00 is served from the cache until 09:00
        /// the next day.
        /// </summary>
        private const double mediaURLCacheTTL = 23 * 3600;

        public static void sync(List<Contact> contacts, Action success, Action failure)
        {
            accountWrapper.sync(contacts, success, failure);
        }

        public static void syncData(Date since, Action<Dictionary<string, object>> success, Action<string> failure)
        {
            accountWrapper.syncData(since, success, failure);
        }

        /// <summary>
        /// Turns the callback API into a Task that completes when the wrapper reports success; the
        /// wrapper is given only a success callback. RunContinuationsAsynchronously keeps awaiting
        /// code from running inline inside the wrapper's callback.
        /// </summary>
        public static Task updateTodoStatus(string id, string status, Dictionary<string, string>? response = null)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            accountWrapper.updateTodoStatus(id, status, response, () => done.SetResult());
            return done.Task;
        }

        public static void setTodoStatus(string todoId, string status, Action? success, Action? failure)
        {
            aiWrapper.setTodoStatus(todoId, status, success, failure);
        }

        public static void validatePhoneNumberForOutbound(string name, string number, Action<CallerIdVerification> success, Action failure)
        {
            callsWrapper.validatePhoneNumberForOutbound(name, number, success, failure);
        }

        public static void onboardUser(string phoneNumber, string userName, string language, Action<string?>? success, Action<CreateAgentError>? failure, string referralCode = "")
        {
            accountWrapper.onboardUser(phoneNumber, userName, language, referralCode, success, failure);
        }

        public enum CreateAgentError { unsupportedCountry, blacklisted, disallowedNumber, voipNumber, serverError }

        /// <summary>
        /// Failure reasons for insertConversation, picked from the RequestFailed description.
        /// </summary>
        public enum MessageInsertFailure { accessLocked, usageExhausted, other }

        /// <summary>
        /// Outcomes of verifyCardSelectionMessage.
        /// </summary>
        public enum CardSelectionMessageVerification { ready, absent, mismatch, unavailable }

        public sealed record UserStatus(bool exists, string name, string phoneNumber, string voipNumber, bool verified);

        public static void fetchUserStatus(Action<UserStatus?>? success, Action<string>? failure)
        {
            accountWrapper.fetchUserStatus(success, failure);
        }

        /// <summary>
        /// Records the user's email and how it was obtained. An email already
        /// held by another account is reported through onConflict; every other
        /// outcome calls onComplete.
        /// </summary>
        public static void setAuthIdentity(string? email, string emailSource, string signupProvider, Action<string>? onConflict = null, Action? onComplete = null)
        {
            accountWrapper.setAuthIdentity(email, emailSource, signupProvider, () =>
            {
                DispatchQueue.main.@async(() => onComplete?.Invoke());
            }, reason =>
            {
                Log.print("[DaltaliaAPI] setAuthIdentity failed: " + reason);
                // The reason is compared exactly; any other failure falls through to onComplete.
                if (reason == "email_in_use")
                {
                    DispatchQueue.main.@async(() => onConflict?.Invoke(reason));
                    return;
                }
                DispatchQueue.main.@async(() => onComplete?.Invoke());
            });
        }

        /// <summary>
        /// Checks by submitting the email through setAuthIdentity with typed and phone as source
        /// and provider: success reports false, only the email_in_use reason reports true, and any
        /// other failure reports false.
        /// </summary>
        public static void emailInUse(string email, Action<bool> completion)
        {
            accountWrapper.setAuthIdentity(email, "typed", "phone", () =>
            {
                DispatchQueue.main.@async(() => completion(false));
            }, reason =>
            {
                DispatchQueue.main.@async(() => completion(reason == "email_in_use"));
            });
        }

        /// <summary>
        /// Requests a verification link for the user's own email. An
        /// already-verified address is reported as such, so the view does
        /// not wait for a message that will not arrive.
        /// </summary>
        public static void requestEmailVerification(string email, Action<EmailVerificationSendResult> completion)
        {
            accountWrapper.sendEmailVerificationLink(email, (alreadyVerified, devLink) =>
            {
                // A returned devLink that parses as an absolute URI is opened with the system
                // launcher on the main queue; completion is called directly from the wrapper
                // callback, not posted to the main queue.
                if (devLink is not null && Uri.TryCreate(devLink, UriKind.Absolute, out var uri))
                {
                    DispatchQueue.main.@async(() => Windows.System.Launcher.LaunchUriAsync(uri));
                }
                completion(alreadyVerified ? EmailVerificationSendResult.alreadyVerified : EmailVerificationSendResult.sent);
            }, reason =>
            {
                // Only email_in_use maps to ErrorEmailAlreadyInUse; every other reason becomes
                // Undefined, passed along with the reason.
                var code = reason == "email_in_use" ? Firebase.AuthErrorCode.ErrorEmailAlreadyInUse : Firebase.AuthErrorCode.Undefined;
                completion(EmailVerificationSendResult.failed(new Firebase.AuthError(code, reason)));
            });
        }

        public static void checkSignupEligibility(string phoneNumber, Action<bool, string> success, Action failure)
        {
            accountWrapper.checkSignupEligibility(phoneNumber, success, failure);
        }

        /// <summary>
        /// Closed result type: two shared singletons and one case carrying the error; callers match
        /// on the nested record types.
        /// </summary>
        public abstract record EmailVerificationSendResult
        {
            public static readonly EmailVerificationSendResult alreadyVerified = new AlreadyVerified();
            public static readonly EmailVerificationSendResult sent = new Sent();

            public static EmailVerificationSendResult failed(Exception error) => new Failed(error);

            public sealed record AlreadyVerified : EmailVerificationSendResult;

            public sealed record Sent : EmailVerificationSendResult;

            public sealed record Failed(Exception error) : EmailVerificationSendResult;
        }

        /// <summary>
        /// Closed result type for insertCardSelection: two shared singletons and one case carrying
        /// the inserted row.
        /// </summary>
        public abstract record CardSelectionInsertResult
        {
            public static readonly CardSelectionInsertResult alreadySelected = new AlreadySelected();
            public static readonly CardSelectionInsertResult failed = new Failed();

            public static CardSelectionInsertResult inserted(MessageStruct message) => new Inserted(message);

            public sealed record Inserted(MessageStruct message) : CardSelectionInsertResult;

            public sealed record AlreadySelected : CardSelectionInsertResult;

            public sealed record Failed : CardSelectionInsertResult;
        }

        /// <summary>
        /// Validates the invite code used before sign-in.
        /// </summary>
        public static void validateReferralCode(string code, Action<bool> success, Action failure)
        {
            accountWrapper.validateReferralCode(code, success, failure);
        }

        public static void fetchReferralInfo(Action<Dictionary<string, object?>> success, Action<string>? failure)
        {
            accountWrapper.fetchReferralInfo(success, failure);
        }

        /// <summary>
        /// Redeems a friend's referral code for a signed-in account; the answer says whether it was
        /// applied.
        /// </summary>
        public static void redeemReferralCode(string code, Action<Dictionary<string, object>> success, Action<string> failure)
        {
            accountWrapper.requestJSON("redeemReferralCode", Acheron.Wrapper.Method.post, new Dictionary<string, object> { ["code"] = code }, true, null, success, failure);
        }

        /// <summary>
        /// Wraps the callback API in a Task; a failure faults it with NetworkError.
        /// </summary>
        public static Task<string> generateWelcomeMessage()
        {
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            callsWrapper.generateWelcomeMessage(message => done.SetResult(message), () => done.SetException(new NetworkError()));
            return done.Task;
        }

        /// <summary>
        /// Carries only the fixed message requestFailed; used to fault the tasks built from
        /// callback failures.
        /// </summary>
        public sealed class NetworkError : Exception
        {
            public NetworkError() : base("requestFailed")
            {
            }
        }

        public static void preparePhoneCall(string assistantId, Action success, Action<string>? failure)
        {
            // The call methods from here on pass their arguments unchanged to callsWrapper.
            callsWrapper.preparePhoneCall(assistantId, success, failure);
        }

        public static void injectCallMessage(Dictionary<string, object?> @params, Action success, Action<string>? failure)
        {
            callsWrapper.injectCallMessage(@params, success, failure);
        }

        public static void dialDigitsViaKeypad(Dictionary<string, object?> @params, Action success, Action<string>? failure)
        {
            callsWrapper.dialDigitsViaKeypad(@params, success, failure);
        }

        public static void manageCall(Dictionary<string, object?> @params, Action success, Action<string>? failure)
        {
            callsWrapper.manageCall(@params, success, failure);
        }

        public static void toggleLiveKitRoomAccess(string roomName, Action<string, string> success, Action<string>? failure)
        {
            callsWrapper.toggleLiveKitRoomAccess(roomName, success, failure);
        }

        public static void voipCall(Dictionary<string, object?> @params, Action<Dictionary<string, object?>> success, Action<string>? failure)
        {
            callsWrapper.voipCall(@params, success, failure);
        }

        // A signing failure falls back to the Firebase Storage download URL.
        // Concurrent requests for the same path share one signing request.
        public static void signMediaURL(string path, Action<Uri?> completion)
        {
            Uri? cached;
            lock (mediaURLCacheLock)
            {
                // The cache check and the waiter registration happen under one lock, so two
                // callers cannot both start a request for the same path.
                cached = mediaURLCache.TryGetValue(path, out var entry)
                    && new Date().timeIntervalSince(entry.fetchedAt) < mediaURLCacheTTL
                    ? entry.url : null;
                if (cached is null)
                {
                    if (mediaURLWaiters.TryGetValue(path, out var waiters))
                    {
                        // A request for this path is already running; finishSigning will call this
                        // completion with its result.
                        waiters.Add(completion);
                        MediaLog.log(MediaLog.Stage.sign, $"join in-flight path={path}");
                        return;
                    }
                    // The first caller registers itself as the only waiter and then signs; its
                    // completion is also delivered through finishSigning.
                    mediaURLWaiters[path] = new List<Action<Uri?>> { completion };
                }
            }
            if (cached is not null)
            {
                MediaLog.log(MediaLog.Stage.sign, $"cache hit path={path}");
                // A cache hit is answered directly on the calling thread, outside the lock.
                completion(cached);
                return;
            }
            MediaLog.log(MediaLog.Stage.sign, $"request path={path}");
            // Example: three calls for one uncached path while signing is in flight produce one
            // request and three completions with the same URL.
            callsWrapper.signMediaURL(path, url =>
            {
                if (url is not null)
                {
                    MediaLog.log(MediaLog.Stage.sign, $"ok path={path} -> host={url.Host}");
                    finishSigning(path, url);
                    return;
                }
                MediaLog.log(MediaLog.Stage.sign, $"FAILED path={path} (no url in /media/sign response) — falling back to Firebase Storage");
                // The fallback result, null included, goes to finishSigning, so the waiters get
                // null when both ways fail.
                Firebase.downloadURL(path, fallbackURL =>
                {
                    MediaLog.log(MediaLog.Stage.sign, fallbackURL is not null
                        ? $"fallback ok path={path} -> host={fallbackURL.Host}"
                        : $"fallback FAILED path={path} (Firebase Storage downloadURL nil)");
                    finishSigning(path, fallbackURL);
                });
            });
        }

        /// <summary>
        /// Cached, unexpired URL only; callers that need a fresh one use
        /// signMediaURL.
        /// </summary>
        public static Uri? cachedMediaURL(string path) => cachedSignedURL(path);

        public static void message(Dictionary<string, object?> @params, Action success, Action failure)
        {
            aiWrapper.message(@params, success, failure);
        }

        public static void react(Tapback? tapback, Message message, string assistantId, Action success, Action failure)
        {
            // The message id is lowercased; the device, display and user fields accompany the
            // reaction as in the vault notifications.
            aiWrapper.react(new Dictionary<string, object?>
            {
                ["assistant_id"] = assistantId,
                ["message_id"] = message.raw.id.ToLowerInvariant(),
                ["reaction"] = tapback?.rawValue, // null withdraws the reaction
                ["device_id"] = deviceId,
                ["supports_chat_cards"] = true,
                ["browser_display"] = browserDisplay,
                ["user_name"] = Observers.user.name,
                ["phoneNumber"] = Observers.user.phoneNumber,
                ["language"] = Observers.user.user_language,
                ["timezone"] = TimeZoneInfo.Local.identifier,
            }, success, failure);
        }

        /// <summary>
        /// Starts the greeting exchange in the cloud, then polls for the
        /// new messages a few times.
        /// </summary>
        public static void startFirstText(string assistantId)
        {
            // The first name is the first space-separated token of the stored user name, so "
            // first last " gives "first".
            var first = (Observers.userDefaults.userName ?? "")
                .Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
            var assistant = (Observers.assistants.assistant(assistantId)?.name ?? "").Trim();

            string greeting;
            // One of four greeting variants is picked by which of the two names is non-empty; each
            // template is localized before formatting.
            if (first.Length > 0 && assistant.Length > 0)
            {
                greeting = StringAcheron.format("Hi %1$@, I'm %2$@. I answer and make calls, text, and email for you.".localized, first, assistant);
            }
            else if (assistant.Length > 0)
            {
                greeting = StringAcheron.format("Hi, I'm %@. I answer and make calls, text, and email for you.".localized, assistant);
            }
            else if (first.Length > 0)
            {
                greeting = StringAcheron.format("Hi %@, I'm your assistant. I answer and make calls, text, and email for you.".localized, first);
            }
            else
            {
                greeting = "Hi, I'm your assistant. I answer and make calls, text, and email for you.".localized;
            }

            // The greeting and two further lines are sent as separate beats, each localized.
            var beats = new List<string>
            {
                greeting + "\n\n" + "The best way to use me is to text or talk to me like you would a person. Ask me whatever's on your mind. The more you treat me like a human, the better I can help.".localized,
                "Who should I call today?".localized,
                "You can also head to Home to help me get to know you and choose what else you'd like me to handle.".localized,
            };

            aiWrapper.startFirstText(new Dictionary<string, object?>
            {
                ["assistant_id"] = assistantId,
                ["beats"] = beats,
            });

            // No callback is passed to the start request, so three delta bursts at 8, 16 and 24
            // seconds pick up the messages it produces.
            double[] catchUps = { 8, 16, 24 };
            foreach (var delay in catchUps)
            {
                DispatchQueue.main.asyncAfter(delay, Daltalia.deltaPoller.burst);
            }
        }

        // --- Memories ------------------------------------------------------

        public static void updateMemory(
            string content,
            Dictionary<string, string?> scope,
            Action<MemoryUpdateResponse> success,
            Action<string> failure,
            string? contactId = null,
            string? assistantId = null)
        {
            var @params = new Dictionary<string, object?>
            {
                ["content"] = content,
                ["scope"] = scope,
            };
            // contact_id and assistant_id are added only when given, so an absent id leaves the
            // key out rather than sending null.
            if (contactId is not null) @params["contact_id"] = contactId;
            if (assistantId is not null) @params["assistant_id"] = assistantId;
            aiWrapper.updateMemory(@params, success, failure);
        }

        public static void transferMemories(
            string direction,
            string mode,
            string assistantId,
            List<Dictionary<string, object?>> items,
            Action<MemoryTransferResponse> success,
            Action<string> failure,
            string? sourceAssistantId = null)
        {
            var @params = new Dictionary<string, object?>
            {
                ["direction"] = direction,
                ["mode"] = mode,
                ["assistant_id"] = assistantId,
                ["items"] = items,
            };
            // source_assistant_id is included only when given.
            if (sourceAssistantId is not null) @params["source_assistant_id"] = sourceAssistantId;
            aiWrapper.transferMemories(@params, success, failure);
        }

        public static void editScheduledCall(string scheduleId, string instruction, Action<ScheduledCallEditResponse> success, Action<string> failure)
        {
            // The schedule id is lowercased, and the locale uses underscores: a culture named
            // en-US is sent as en_US.
            aiWrapper.editScheduledCall(new Dictionary<string, object?>
            {
                ["schedule_id"] = scheduleId.ToLowerInvariant(),
                ["instruction"] = instruction,
                ["timezone"] = TimeZoneInfo.Local.identifier,
                ["locale"] = System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_'),
            }, success, failure);
        }

        public static Task<bool> requiresForceUpgrade()
        {
            // Same Task wrapping as generateWelcomeMessage; a failure faults the task with
            // NetworkError.
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            accountWrapper.requiresForceUpgrade(forceUpgrade => done.SetResult(forceUpgrade), () => done.SetException(new NetworkError()));
            return done.Task;
        }

        public static void forgetMemory(string memory, Action success, Action failure) => aiWrapper.forgetMemory(memory, success, failure);
        public static void forgetAllMemories(string allMemories, Action success, Action failure) => aiWrapper.forgetAllMemories(allMemories, success, failure);
        public static void initiatePhoneSwitch(string phoneNumber, string purpose, string? friendlyName, Action<PhoneSwitchStart> success, Action<string> failure) => accountWrapper.initiatePhoneSwitch(phoneNumber, purpose, friendlyName, success, failure);
        public static void removeAlternatePhoneNumber(Action success, Action failure) => accountWrapper.removeAlternatePhoneNumber(success, failure);

        public static void logoutSession(Action success, Action failure) => accountWrapper.logoutSession(success, failure);
        public static void deleteAccount(Action success, Action failure) => accountWrapper.deleteAccount(success, failure);

        /// <summary>
        /// Defaults key shared by recordCarrierSync and canSyncCarrier.
        /// </summary>
        private static string lastSyncCarrierDateKey => UserDefaultsObserver.Key.lastSyncCarrierDate.rawValue;

        /// <summary>
        /// Stamps the time of a successful carrier lookup, read back by
        /// canSyncCarrier.
        /// </summary>
        public static void recordCarrierSync()
        {
            UserDefaults.standard.@set(new Date(), lastSyncCarrierDateKey);
        }

        /// <summary>
        /// True when no carrier lookup has been stamped within the last 24
        /// hours, or the stamp lies in the future.
        /// </summary>
        public static bool canSyncCarrier
        {
            get
            {
                if (UserDefaults.standard.date(lastSyncCarrierDateKey) is not { } last)
                {
                    return true;
                }
                var elapsed = new Date().timeIntervalSince(last);
                // Example: a stamp 23 hours old gives elapsed 82800, below 86400, so false; a
                // stamp one minute ahead gives a negative elapsed and true.
                return elapsed < 0 || elapsed >= 24 * 3600;
            }
        }

        /// <summary>
        /// Calls success at once when a lookup ran recently; otherwise looks
        /// the carrier up and stamps the time on success.
        /// </summary>
        public static void lookupCarrier(Action success, Action failure)
        {
            if (!canSyncCarrier)
            {
                success();
                return;
            }
            // The stamp is written before success runs, and only on success; a failure leaves the
            // old stamp, so the next call tries again.
            accountWrapper.lookupCarrier(() => { recordCarrierSync(); success(); }, failure);
        }

        public static void confirmEmailVerification(string? email, Action<string> success, Action<string> failure) => accountWrapper.confirmEmailVerification(email, success, failure);

        // --- Voice cloning + intro recording ------------------------

        public static void cloneVoice(string audioUrl, string name, string language, Action success, Action failure) => aiWrapper.cloneVoice(audioUrl, name, language, success, failure);

        /// <summary>
        /// A missing scope defaults to IntroductionScope.defaultIntroduction.
        /// </summary>
        public static void saveIntroRecording(string audioPath, Action<IntroRecording> success, Action<string> failure, IntroductionScope? scope = null) => aiWrapper.saveIntroRecording(audioPath, scope ?? IntroductionScope.defaultIntroduction, success, failure);

        public static void saveCallAudio(string audioPath, string name, Action<CallAudioStruct, List<CallAudioStruct>> success, Action<string> failure) => aiWrapper.saveCallAudio(audioPath, name, success, failure);

        public static void removeCallAudio(string audioPath, Action<List<CallAudioStruct>, CallAudioStruct, CallAudioStruct> success, Action<string> failure) => aiWrapper.removeCallAudio(audioPath, success, failure);

        public static void deleteIntroRecording(IntroductionScope scope, Action success, Action<string> failure) => aiWrapper.deleteIntroRecording(scope, success, failure);

        // --- Carrier ID: USCA voip purchase ----------------------------

        public static void purchaseUSCAVOIPNumber(string carrierName, string phoneNumber, Action success, Action failure) => accountWrapper.purchaseUSCAVOIPNumber(carrierName, phoneNumber, success, failure);

        // --- SIP answering and hours purchase ---

        public static void fetchSipAnsweringAddress(Action<string> success, Action failure) => accountWrapper.fetchSipAnsweringAddress(success, failure);
        public static void prepareHoursPurchase(Action<string> success, Action failure) => accountWrapper.prepareHoursPurchase(success, failure);
        public static void purchaseHours(string productId, string signedTransaction, Action<int> success, Action failure) => accountWrapper.purchaseHours(productId, signedTransaction, success, failure);

        /// <summary>
        /// Reports a device-gathered app event. completion tells whether the
        /// report went through.
        /// </summary>
        public static void sendAppleEvent(Dictionary<string, object?> @params, Action<bool> completion)
        {
            // Any answer counts as true and any failure as false; the response body is ignored.
            aiWrapper.requestJSON("device/events", Acheron.Wrapper.Method.post, @params, true, null,
                _ => completion(true), _ => completion(false));
        }

        public static void requestHealthSetup(string setup, Action<bool> completion)
        {
            accountWrapper.requestHealthSetup(setup, completion);
        }

        /// <summary>
        /// Re-sends the current call answering mode with the device permissions.
        /// </summary>
        public static void syncCallAnsweringMode()
        {
            // Sends the mode as an explicit change; because syncPermissions adds the unclaimed
            // mode with TryAdd, this explicit value is the one that goes out.
            syncPermissions(new Dictionary<string, string> { ["call_answering_mode"] = Observers.userDefaults.callAnsweringMode });
        }

        // --- Device permissions ---------------

        public static void syncPermissions(Dictionary<string, string>? changes = null, Action<string>? failure = null)
        {
            // Nothing is sent without a signed-in user.
            if (Observers.user.userId.Length == 0)
            {
                return;
            }
            // An unclaimed answering mode other than "off" is added to the
            // changes unless they already carry one.
            var effective = new Dictionary<string, string>(changes ?? new Dictionary<string, string>());
            // effective is a copy, so adding the mode below leaves the caller's dictionary
            // unchanged.
            if (!Observers.userDefaults.callAnsweringModeClaimed && Observers.userDefaults.callAnsweringMode != "off")
            {
                effective.TryAdd("call_answering_mode", Observers.userDefaults.callAnsweringMode);
            }
            // Fixed fields describe this device as a non-phone with health unavailable, and
            // notifications as always or never from the local setting.
            var payload = new Dictionary<string, object?>
            {
                ["platform"] = DaltaliaAPI.platform,
                ["device_name"] = DaltaliaAPI.deviceName,
                ["is_phone"] = false,
                ["notifications"] = Observers.userDefaults.notificationsEnabled ? "always" : "never",
                ["health_status"] = "unavailable",
            };
            // The location status is left out while the OS state is indeterminate, and reads
            // unknown when no status is known.
            if (!PermissionType.location.osIndeterminate)
            {
                payload["location_status"] = (Observers.location.locationStatus is { } locationAuthorization ? locationAuthorization.ToString() : "unknown");
            }
            // Vault key fields are sent only when the keyring holds them.
            if (VaultKeyring.publicKey is { } dataVaultPublicKey)
            {
                payload["vault_public_key"] = dataVaultPublicKey;
            }
            if (VaultKeyring.heldKeyId is { } dataVaultKeyId)
            {
                payload["vault_key_id"] = dataVaultKeyId;
            }
            // Only preferences whose value differs from the last reported one
            // go out.
            var lastReported = Observers.userDefaults.reportedDevicePreferences;
            // Example: with location_preference last reported as its current value and
            // calendar_read_preference never reported, only calendar_read_preference is sent.
            var plaintext = devicePreferences.Where(pair => !lastReported.TryGetValue(pair.Key, out var previously) || previously != pair.Value).ToDictionary(pair => pair.Key, pair => pair.Value);
            foreach (var pair in plaintext)
            {
                payload[pair.Key] = pair.Value;
            }
            // The changed preferences go out both inside payload and as plaintext; this method
            // does not update reportedDevicePreferences, settleDevicePreferences does.
            accountWrapper.syncDevicePermissions(effective, payload, plaintext, null, failure);
        }

        /// <summary>
        /// The device's effective calendar, reminders, location and health
        /// access levels.
        /// </summary>
        public static Dictionary<string, string> devicePreferences => new()
        {
            ["calendar_read_preference"] = PermissionType.calendar.effectiveReadAccess.rawValue,
            ["calendar_write_preference"] = PermissionType.calendar.effectiveWriteAccess.rawValue,
            ["reminders_read_preference"] = PermissionType.reminders.effectiveReadAccess.rawValue,
            ["reminders_write_preference"] = PermissionType.reminders.effectiveWriteAccess.rawValue,
            ["location_preference"] = PermissionType.location.effectiveAccessLevel.rawValue,
            ["health_preference"] = PermissionType.health.effectiveAccessLevel.rawValue,
        };

        /// <summary>
        /// Marks what was sent as reported, and applies the values the server
        /// reports for keys that were not sent.
        /// </summary>
        public static void settleDevicePreferences(Dictionary<string, string> sent, Dictionary<string, object?> server)
        {
            var reported = Observers.userDefaults.reportedDevicePreferences;
            // Only the six keys of devicePreferences are considered; any other server keys are
            // ignored.
            foreach (var key in devicePreferences.Keys)
            {
                // A sent value is recorded as reported without touching local access.
                if (sent.TryGetValue(key, out var value))
                {
                    reported[key] = value;
                    continue;
                }
                if (server.@string(key) is not { } stored)
                {
                    continue;
                }
                // A server value equal to the last reported one is skipped, so only server-side
                // changes are applied locally.
                if (reported.TryGetValue(key, out var known) && known == stored)
                {
                    continue;
                }
                // An unparseable value is skipped and not marked reported, so it is checked again
                // on the next call.
                if (AccessLevelDaltalia.from(stored) is not { } access)
                {
                    continue;
                }
                // alwaysForeground from the server is applied locally as always.
                var readable = access == AccessLevel.alwaysForeground ? AccessLevel.always : access;
                // The permission is picked by key prefix, anything else being health; the suffix
                // then picks read, write or the single access level. Example: location_preference
                // sets PermissionType.location.accessLevel.
                PermissionType kind = key.StartsWith("calendar") ? PermissionType.calendar
                    : key.StartsWith("reminders") ? PermissionType.reminders
                    : key.StartsWith("location") ? PermissionType.location
                    : PermissionType.health;
                if (key.EndsWith("_read_preference"))
                {
                    kind.readAccess = readable;
                }
                else if (key.EndsWith("_write_preference"))
                {
                    kind.writeAccess = readable;
                }
                else
                {
                    kind.accessLevel = readable;
                }
                // Only an applied value is recorded as reported.
                reported[key] = stored;
            }
            // The updated map is assigned back through the property setter.
            Observers.userDefaults.reportedDevicePreferences = reported;
        }

        /// <summary>
        /// Card ids already handled by autoAllowSignIn during this process.
        /// </summary>
        private static readonly HashSet<string> autoAllowedCards = new();
        /// <summary>
        /// One instance of each wrapper serves every request; dataWrapper is public so other code
        /// can issue row requests directly.
        /// </summary>
        private static readonly AccountWrapper accountWrapper = new();
        private static readonly AIWrapper aiWrapper = new();
        private static readonly CallsWrapper callsWrapper = new();
        public static readonly DataWrapper dataWrapper = new();
        /// <summary>
        /// Guards mediaURLCache and mediaURLWaiters together.
        /// </summary>
        private static readonly object mediaURLCacheLock = new();
        /// <summary>
        /// Signed URLs by storage path, each with its fetch time for the TTL check.
        /// </summary>
        private static readonly Dictionary<string, CachedMediaURL> mediaURLCache = new();
        /// <summary>
        /// Completions waiting on an in-flight signing, keyed by path; a present key means a
        /// request for that path is running.
        /// </summary>
        private static readonly Dictionary<string, List<Action<Uri?>>> mediaURLWaiters = new();

        /// <summary>
        /// Read-only projection of a message row for the shared-messages list, built either from a
        /// raw server dictionary or from an already decoded MessageStruct.
        /// </summary>
        public sealed class AssistantSharedMessageRow
        {
            public readonly string id;
            public readonly string? role;
            public readonly string? status;
            public readonly string? message;
            public readonly bool? deleted;
            public readonly Date? createdAt;
            public readonly string? replyToId;
            public readonly List<string>? images;
            public readonly List<string>? attachments;
            public readonly List<string>? sources;
            public readonly MessageCard? card;
            public readonly MessageInteraction? interaction;
            public readonly MessageExchange? exchange;
            public readonly MessageExternal? external;

            private AssistantSharedMessageRow(string id, string? role, string? status, string? message, bool? deleted, Date? createdAt, string? replyToId, List<string>? images, List<string>? attachments, List<string>? sources, MessageCard? card, MessageInteraction? interaction, MessageExchange? exchange, MessageExternal? external)
            {
                this.id = id;
                this.role = role;
                this.status = status;
                this.message = message;
                this.deleted = deleted;
                this.createdAt = createdAt;
                this.replyToId = replyToId;
                this.images = images;
                this.attachments = attachments;
                this.sources = sources;
                this.card = card;
                this.interaction = interaction;
                this.exchange = exchange;
                this.external = external;
            }

            /// <summary>
            /// Copies the top-level fields and the body's lists and nested objects from a decoded
            /// message.
            /// </summary>
            public AssistantSharedMessageRow(MessageStruct raw)
                : this(raw.id, raw.role, raw.status, raw.message, raw.deleted, raw.createdAt, raw.replyToId, raw.body.images, raw.body.attachments, raw.body.sources, raw.body.card, raw.body.interaction, raw.body.exchange, raw.body.external)
            {
            }

            /// <summary>
            /// Rows without a string id decode to null. Timestamps and the reply id are read from
            /// snake_case keys first, then camelCase, and the nested card, interaction, exchange
            /// and external objects are decoded only when present as maps.
            /// </summary>
            public static AssistantSharedMessageRow? fromRow(Dictionary<string, object> atts)
            {
                if (atts.@string("id") is not { } id)
                {
                    return null;
                }
                var card = atts.map("card");
                var interaction = atts.map("interaction");
                var exchange = atts.map("exchange");
                var external = atts.map("external");
                return new AssistantSharedMessageRow(
                    id,
                    atts.@string("role"),
                    atts.@string("status"),
                    atts.@string("message"),
                    atts.@bool("deleted"),
                    atts.date("created_at") ?? atts.date("createdAt"),
                    atts.@string("reply_to_id") ?? atts.@string("replyToId"),
                    atts.strings("images"),
                    atts.strings("attachments"),
                    atts.strings("sources"),
                    card != null ? MessageCard.fromJSON(card) : null,
                    interaction != null ? MessageInteraction.fromJSON(interaction) : null,
                    exchange != null ? MessageExchange.fromJSON(exchange) : null,
                    external != null ? MessageExternal.fromJSON(external) : null);
            }
        }

        /// <summary>
        /// The message rows embedded under an assistant row, used only to pick that assistant's
        /// preview text.
        /// </summary>
        private sealed class EmbeddedLastMessage
        {
            public readonly string id;
            public readonly List<Row> message;

            public EmbeddedLastMessage(string id, List<Row> message)
            {
                this.id = id;
                this.message = message;
            }

            /// <summary>
            /// A missing id gives null; when maps yields nothing for message, the list is empty.
            /// </summary>
            public static EmbeddedLastMessage? fromRow(Dictionary<string, object> atts)
            {
                if (atts.@string("id") is not { } id)
                {
                    return null;
                }
                var rows = atts.maps("message")?.Select(Row.fromRow).ToList() ?? new List<Row>();
                return new EmbeddedLastMessage(id, rows);
            }

            public sealed class Row
            {
                private readonly string? role;
                private readonly bool? deleted;
                private readonly string? replyToId;
                private readonly List<string>? images;
                private readonly List<string>? attachments;
                private readonly MessageCard? card;
                private readonly MessageInteraction? interaction;
                private readonly MessageExchange? exchange;
                private readonly MessageExternal? external;
                public readonly Date? createdAt;
                public readonly string? message;

                public Row(string? role, Date? createdAt, string? message, bool? deleted, string? replyToId, List<string>? images, List<string>? attachments, MessageCard? card, MessageInteraction? interaction, MessageExchange? exchange, MessageExternal? external)
                {
                    this.role = role;
                    this.deleted = deleted;
                    this.replyToId = replyToId;
                    this.images = images;
                    this.attachments = attachments;
                    this.card = card;
                    this.interaction = interaction;
                    this.exchange = exchange;
                    this.external = external;
                    this.createdAt = createdAt;
                    this.message = message;
                }

                /// <summary>
                /// A preview must be plain chat text: not part of an exchange, not external, not a
                /// hidden interaction event as judged by Message, not deleted, and not blank. A
                /// null deleted counts as not deleted.
                /// </summary>
                public bool isShowable =>
                    exchange == null
                    && external == null
                    && !Message.isHiddenInteractionEvent(role, message, replyToId != null, images, attachments, card, interaction)
                    && deleted != true
                    && !string.IsNullOrWhiteSpace(message);

                /// <summary>
                /// Decodes with the same snake_case-then-camelCase fallback as
                /// AssistantSharedMessageRow; nested objects are decoded only when present as maps.
                /// </summary>
                public static Row fromRow(Dictionary<string, object> atts)
                {
                    var card = atts.map("card");
                    var interaction = atts.map("interaction");
                    var exchange = atts.map("exchange");
                    var external = atts.map("external");
                    return new Row(
                        atts.@string("role"),
                        atts.date("created_at") ?? atts.date("createdAt"),
                        atts.@string("message"),
                        atts.@bool("deleted"),
                        atts.@string("reply_to_id") ?? atts.@string("replyToId"),
                        atts.strings("images"),
                        atts.strings("attachments"),
                        card != null ? MessageCard.fromJSON(card) : null,
                        interaction != null ? MessageInteraction.fromJSON(interaction) : null,
                        exchange != null ? MessageExchange.fromJSON(exchange) : null,
                        external != null ? MessageExternal.fromJSON(external) : null);
                }
            }
        }
    }
}

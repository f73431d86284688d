/*
 * Sends authenticated POST requests to the AI service at Config.aiServiceURLString through the
 * inherited requestJSON, one public method per endpoint. Each method builds a parameter
 * dictionary, or forwards the caller's, and turns the reply into either plain success and failure
 * callbacks or a typed result. For message, react, startFirstText, updateMemory, transferMemories,
 * editScheduledCall and setTodoStatus, a successful reply also calls Daltalia.deltaPoller.burst(),
 * after the caller's success handler. Failure paths never call burst; where the failure callback
 * takes no argument, the reason string is dropped or only logged.
 */
using Acheron;

namespace IxvoTia;

public sealed class AIWrapper : FirebaseWrapper {
	public AIWrapper() : base(Config.aiServiceURLString) {}

	public void message(
		Dictionary<string, object> @params,
		Action success,
		Action failure
	) {
		// The positional true and null fill the same requiresAuth and timeout slots that later
		// calls name explicitly, so no timeout value is given here.
		requestJSON("message", Method.post, @params, true, null,
			response => {
				success();
				Daltalia.deltaPoller.burst();
			},
			reason => {
				// The failure callback carries no reason, so this log line, with the base URL it
				// targeted, is the only record of why the call failed.
				Log.print($"⚠️ AIWrapper /message FAILED: {reason}  (baseURL={Config.aiServiceURLString})");
				failure();
			}
		);
	}

	public void react(
		Dictionary<string, object> @params,
		Action success,
		Action failure
	) {
		requestJSON("message/reaction", Method.post, @params, true, null,
			_ => {
				success();
				Daltalia.deltaPoller.burst();
			},
			reason => {
				Log.print("⚠️ AIWrapper /message/reaction FAILED: " + reason);
				failure();
			}
		);
	}

	/// <summary>
	/// There are no caller callbacks: success only triggers burst and failure is only logged, so
	/// callers cannot tell whether the request worked.
	/// </summary>
	public void startFirstText(Dictionary<string, object> @params) {
		requestJSON("startFirstText", Method.post, @params, true, null,
			_ => Daltalia.deltaPoller.burst(),
			reason => Log.print($"⚠️ AIWrapper /startFirstText FAILED: {reason}  (baseURL={Config.aiServiceURLString})")
		);
	}

	public void updateMemory(
		Dictionary<string, object> @params,
		Action<MemoryUpdateResponse> success,
		Action<string> failure
	) {
		requestJSON(
			"memory/update",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: 30,
			response => {
				// Each missing field falls back to a no-change default, so an empty reply object
				// still succeeds with status "no_change", all flags false, empty lists and the
				// localized fallback message.
				success(new(
					response.@string("status") ?? "no_change",
					response.@bool("changed") ?? false,
					response.@bool("road_changed") ?? false,
					response.strings("road_targets") ?? [],
					response.@bool("memory_changed") ?? false,
					response.strings("changes") ?? new(),
					response.@string("message") ?? "No memory changes were needed.".localized
				));
				Daltalia.deltaPoller.burst();
			},
			failure
		);
	}

	public void transferMemories(
		Dictionary<string, object> @params,
		Action<MemoryTransferResponse> success,
		Action<string> failure
	) {
		requestJSON(
			"memory/transfer",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			response => {
				// A reply without these keys reports changed false and a count of 0 rather than
				// failing.
				success(new(
					response.@bool("changed") ?? false,
					response.@int("transferred_count") ?? 0
				));
				Daltalia.deltaPoller.burst();
			},
			failure
		);
	}

	public void editScheduledCall(
		Dictionary<string, object> @params,
		Action<ScheduledCallEditResponse> success,
		Action<string> failure
	) {
		requestJSON(
			"schedule/edit",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: 45,
			response => {
				// Unlike the other fields, assistant_name has no default: it is null when
				// "schedule" is absent or lacks the key, and the missing message becomes an empty
				// string, not localized text.
				success(new(
					response.@string("status") ?? "no_change",
					response.@bool("changed") ?? false,
					response.strings("changes") ?? new(),
					response.@string("message") ?? "",
					response.map("schedule")?.@string("assistant_name")
				));
				Daltalia.deltaPoller.burst();
			},
			failure
		);
	}

	public void forgetMemory(
		string memory,
		Action success,
		Action failure
	) {
		// The forget request is phrased as a plain-language instruction to the running-memory
		// endpoint, so a memory of "my old address" is sent as "Forget my old address.".
		var params_ = new Dictionary<string, object> {
			["user_name"] = Observers.user.name,
			["timezone"] = TimeZoneInfo.Local.identifier,
			["message"] = $"Forget {memory}.",
		};
		requestJSON(
			"updateRunningUserMemory",
			Method.post,
			params_,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			_ => failure()
		);
	}

	/// <summary>
	/// Uses the same endpoint and parameters as forgetMemory, but sends the whole list as one
	/// instruction string instead of one request per memory.
	/// </summary>
	public void forgetAllMemories(
		string allMemories,
		Action success,
		Action failure
	) {
		var params_ = new Dictionary<string, object> {
			["user_name"] = Observers.user.name,
			["timezone"] = TimeZoneInfo.Local.identifier,
			["message"] = $"Forget these memories: {allMemories}.",
		};
		requestJSON(
			"updateRunningUserMemory",
			Method.post,
			params_,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			_ => failure()
		);
	}

	public void setTodoStatus(
		string todoId,
		string status,
		Action success,
		Action failure
	) {
		// The id is lower-cased with invariant culture, so "AB12" is sent as "ab12", while status
		// goes through unchanged.
		var @params = new Dictionary<string, object> {
			["todo_id"] = todoId.ToLowerInvariant(),
			["status"] = status,
		};
		requestJSON(
			"updateTodoStatus",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: 30,
			_ => {
				success();
				Daltalia.deltaPoller.burst();
			},
			_ => failure()
		);
	}

	public void cloneVoice(
		string audioUrl,
		string name,
		string language,
		Action success,
		Action failure
	) {
		var @params = new Dictionary<string, object> {
			["audioUrl"] = audioUrl,
			["name"] = name,
			["language"] = language,
		};
		requestJSON(
			"cloneVoice",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			_ => failure()
		);
	}

	public void saveIntroRecording(
		string audioPath,
		IntroductionScope scope,
		Action<IntroRecording> success,
		Action<string> failure
	) {
		var @params = new Dictionary<string, object> {
			["audioPath"] = audioPath,
			["scope"] = scope.apiValue,
		};
		if (scope.contactId is { } contactId)
			@params["contactId"] = contactId.ToLowerInvariant();

		requestJSON(
			"introduce-daltalia/recording",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: 60,
			response => {
				var recording = response.map("recording");
				// Even after a successful request, all three of path, transcript and
				// durationSeconds must be present, or the caller gets a failure with a fixed
				// message.
				if (recording?.@string("path") is { } path &&
				    recording.@string("transcript") is { } transcript &&
				    recording.@double("durationSeconds") is { } duration)
					success(new() {
						path = path,
						transcript = transcript,
						durationSeconds = duration,
					});
				else
					failure("The saved introduction response was invalid.");
			},
			failure
		);
	}

	public void saveCallAudio(
		string audioPath,
		string name,
		Action<CallAudioStruct, List<CallAudioStruct>> success,
		Action<string> failure
	) {
		var @params = new Dictionary<string, object> {
			["audioPath"] = audioPath,
			["name"] = name,
		};
		requestJSON(
			"call-audio",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: 90,
			response => {
				var uploaded = response.map("audio");

				// Only path is required here; name and durationSeconds may be null in the
				// resulting struct.
				if (uploaded?.@string("path") is not { } path) {
					failure("The saved audio response was invalid.");
					return;
				}

				var saved = new CallAudioStruct {
					mode = "custom",
					path = path,
					name = uploaded.@string("name"),
					durationSeconds = uploaded.@double("durationSeconds"),
				};

				// If the reply has no usable "files" list, the caller gets a one-element list
				// holding just the newly saved audio.
				success(saved, callAudioFiles(response) ?? [saved]);
			},
			failure
		);
	}

	public void removeCallAudio(
		string audioPath,
		Action<List<CallAudioStruct>, CallAudioStruct, CallAudioStruct> success,
		Action<string> failure
	) {
		requestJSON(
			"call-audio/remove",
			Method.post,
			new Dictionary<string, object> { ["audioPath"] = audioPath },
			requiresAuth: true,
			timeout: null,
			response => success(
				callAudioFiles(response) ?? [],
				Structs.body(response.map("holdMusic"), CallAudioStruct.fromJSON),
				Structs.body(response.map("backgroundAudio"), CallAudioStruct.fromJSON)
			),
			failure
		);
	}

	/// <summary>
	/// How absent or malformed "files" entries are handled is left to Structs.list and
	/// Structs.body; callers treat a null result as no list.
	/// </summary>
	private static List<CallAudioStruct>? callAudioFiles(
		Dictionary<string, object> response
	) =>
		Structs.list(
			response.GetValueOrDefault("files"),
			value => Structs.body(value, CallAudioStruct.fromJSON)
		);

	public void deleteIntroRecording(
		IntroductionScope scope,
		Action success,
		Action<string> failure
	) {
		// This builds the same scope and contactId parameters as saveIntroRecording, so both
		// requests identify the recording in the same way.
		var @params = new Dictionary<string, object> {
			["scope"] = scope.apiValue,
		};
		if (scope.contactId is { } contactId)
			@params["contactId"] = contactId.ToLowerInvariant();

		requestJSON(
			"introduce-daltalia/recording/delete",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			failure
		);
	}
}

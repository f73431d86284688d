using Acheron;

namespace IxvoTia;

public sealed class CallsWrapper : FirebaseWrapper {
	public CallsWrapper() : base(Config.callsServiceURLString) {}

	public void validatePhoneNumberForOutbound(
		string name,
		string number,
		Action<CallerIdVerification> success,
		Action failure
	) {
		var params_ = new Dictionary<string, object> {
			["friendlyName"] = name,
			["phoneNumber"] = number,
		};
		requestJSON(
			"validatePhoneNumberForOutbound",
			Method.post,
			params_,
			requiresAuth: true,
			timeout: null,
			attributes => {
				// The alreadyVerified flag is checked first, so a reply carrying both the flag and
				// a code resolves as already verified; a code is required only when the flag is
				// not true.
				if (attributes.@bool("alreadyVerified") == true) {
					success(CallerIdVerification.alreadyVerified);
					return;
				}
				if (attributes.@string("validationCode") is not { } code) {
					failure();
					return;
				}
				success(CallerIdVerification.code(code));
			},
			_ => failure()
		);
	}

	public void generateWelcomeMessage(
		Action<string> success,
		Action failure
	) {
		// Sends the current user's name and stored context, plus the local time zone identifier.
		var @params = new Dictionary<string, object> {
			["user_name"] = Observers.user.name,
			["context"] = Observers.user.user_context,
			["timezoneOfUser"] = TimeZoneInfo.Local.identifier,
		};
		requestJSON(
			"generateWelcomeMessage",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			json => {
				if (json.@string("welcome_message") is not { } message) {
					failure();
					return;
				}
				success(message);
			},
			_ => failure()
		);
	}

	public void preparePhoneCall(
		string assistantId,
		Action success,
		Action<string> failure
	) {
		var @params = new Dictionary<string, object> { ["assistant_id"] = assistantId };

		// requestData is used here and in the next three methods because success ignores the reply
		// body, while failure forwards the reason string unchanged.
		requestData(
			"preparePhoneCall",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			failure
		);
	}

	public void injectCallMessage(
		Dictionary<string, object> @params,
		Action success,
		Action<string> failure
	) {
		requestData(
			"injectCallMessage",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			failure
		);
	}

	public void dialDigitsViaKeypad(
		Dictionary<string, object> @params,
		Action success,
		Action<string> failure
	) {
		requestData(
			"dialDigitsViaKeypad",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			failure
		);
	}

	public void manageCall(
		Dictionary<string, object> @params,
		Action success,
		Action<string> failure
	) {
		requestData(
			"manageCall",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			_ => success(),
			failure
		);
	}

	public void toggleLiveKitRoomAccess(
		string roomName,
		Action<string, string> success,
		Action<string> failure
	) {
		var @params = new Dictionary<string, object> { ["room_name"] = roomName };
		requestJSON(
			"toggleLiveKitRoomAccess",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			json => {
				// Both token and url are required; if either is missing, the whole call fails with
				// a fixed message.
				if (json.@string("token") is not { } token ||
				    json.@string("url") is not { } url) {
					failure("Missing LiveKit token or url");
					return;
				}
				success(token, url);
			},
			failure
		);
	}

	public void voipCall(
		Dictionary<string, object> @params,
		Action<Dictionary<string, object>> success,
		Action<string> failure
	) {
		// The parsed JSON dictionary is passed to the caller as is, without checking any fields.
		requestJSON(
			"voipCall",
			Method.post,
			@params,
			requiresAuth: true,
			timeout: null,
			success,
			failure
		);
	}

	public void signMediaURL(
		string path,
		Action<Uri?> completion
	) {
		requestJSON(
			"media/sign",
			Method.get,
			new Dictionary<string, object> { ["path"] = path },
			requiresAuth: true,
			timeout: null,
			json => completion(json.@string("url") is { } u && Uri.TryCreate(u, UriKind.Absolute, out var uri) ? uri : null),
			_ => completion(null)
		);
	}
}

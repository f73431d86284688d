// STAND-IN for the Firebase client SDK (Firebase Auth: phone and Apple sign-in, ID tokens, auth state; Firestore: the
// users/{uid} document; Storage: uploads, download URLs, deletes), which has no desktop .NET client. It keeps the
// signed-in session on this machine (UserDefaults "firebase") and talks over HTTP to the stand-in server
// (stubs/Server), under the program's accounts service URL + "/firebase" (the -newDataAccountURL launch argument
// with -newData). The SMS code of a phone sign-in is read from the server's /test/verificationCodes, as with
// the Firebase Auth emulator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

public static class Firebase
{
	// phone first: a boot with no saved provider (BootPond, GetValueOrDefault) starts as a phone sign-in, as
	// OnboardingController does.
	public enum SignInProvider { phone, google, apple, unknown }

	public enum AuthErrorCode
	{
		Undefined, ErrorNetworkError, ErrorInvalidPhoneNumber, ErrorInvalidVerificationCode, ErrorSessionExpired,
		ErrorTooManyRequests, ErrorAppNotAuthorized, ErrorCredentialAlreadyInUse, ErrorEmailAlreadyInUse,
		ErrorInvalidCredential, ErrorUserTokenExpired, ErrorObjectNotFound, ErrorPermissionDenied,
	}

	public enum PhoneAuthErrorKind { other, network, tooManyRequests, appNotAuthorized, sessionExpired, invalidCode }

	public sealed class AuthError : Exception
	{
		public readonly AuthErrorCode code;

		public AuthError(AuthErrorCode code, string message) : base(message) => this.code = code;
	}

	public sealed record SignInResult(string uid, string email, string displayName);

	public abstract record PhoneLinkOutcome
	{
		public sealed record Failed(Exception error) : PhoneLinkOutcome;
		public sealed record Linked(string uid) : PhoneLinkOutcome;
		/// The number belongs to another account, which is now the signed-in one.
		public sealed record Switched(string uid) : PhoneLinkOutcome;
	}

	public sealed class AuthStateHandle
	{
		internal readonly Action<string> listener;
		internal AuthStateHandle(Action<string> listener) => this.listener = listener;
	}

	public sealed class UserDocListener
	{
		readonly CancellationTokenSource stop = new();
		internal CancellationToken token => stop.Token;
		public void remove() => stop.Cancel();
	}

	// ---- session ----

	sealed record Session(string uid, string idToken, string refreshToken, Date expiresAt, string phoneNumber, string email, string displayName);

	static readonly object gate = new();
	static readonly UserDefaults store = new("firebase");
	static readonly List<AuthStateHandle> authListeners = new();
	static Session session;
	static bool configured;
	static Wrapper _service;

	static Wrapper service => _service ??= new Wrapper(Config.accountServiceURLString.Trim('/') + "/firebase");

	public static void configure()
	{
		lock (gate)
		{
			if (configured) return;
			configured = true;
			if (store.@string("uid") is { } uid)
				session = new Session(uid, store.@string("idToken"), store.@string("refreshToken"), store.date("expiresAt") ?? new Date(0),
					store.@string("phoneNumber"), store.@string("email"), store.@string("displayName"));
		}
	}

	static Session current
	{
		get
		{
			configure();
			lock (gate) return session;
		}
	}

	public static bool isSignedIn => current != null;
	public static string userId => current?.uid;
	public static string email => current?.email;
	public static string phoneNumber => current?.phoneNumber;

	/// Adopts a session the server handed out, saves it, and tells the auth listeners when the user changed.
	static Session adopt(Dictionary<string, object> json)
	{
		var next = json == null ? null : new Session(
			AttributesAcheron.@string(json, "uid"), AttributesAcheron.@string(json, "idToken"), AttributesAcheron.@string(json, "refreshToken"),
			new Date().addingTimeInterval(AttributesAcheron.@double(json, "expiresIn") ?? 3600),
			AttributesAcheron.@string(json, "phoneNumber"), AttributesAcheron.@string(json, "email"), AttributesAcheron.@string(json, "displayName"));
		string before;
		lock (gate)
		{
			configured = true;
			before = session?.uid;
			session = next;
			store.set(next?.uid, "uid");
			store.set(next?.idToken, "idToken");
			store.set(next?.refreshToken, "refreshToken");
			store.set(next?.expiresAt, "expiresAt");
			store.set(next?.phoneNumber, "phoneNumber");
			store.set(next?.email, "email");
			store.set(next?.displayName, "displayName");
		}
		if (before != next?.uid) notifyAuthListeners();
		return next;
	}

	static void notifyAuthListeners()
	{
		List<AuthStateHandle> listeners;
		lock (gate) listeners = new List<AuthStateHandle>(authListeners);
		var uid = userId;
		foreach (var handle in listeners) DispatchQueue.main.async(() => handle.listener(uid));
	}

	/// Like the SDK, the listener is called once (on the main queue) with the current user, then on every change.
	public static AuthStateHandle addAuthStateListener(Action<string> listener)
	{
		var handle = new AuthStateHandle(listener);
		lock (gate) authListeners.Add(handle);
		DispatchQueue.main.async(() =>
		{
			bool live;
			lock (gate) live = authListeners.Contains(handle);
			if (live) listener(userId);
		});
		return handle;
	}

	public static void removeAuthStateListener(AuthStateHandle handle)
	{
		lock (gate) authListeners.Remove(handle);
	}

	public static void signOut() => adopt(null);

	/// The current ID token, refreshed when it is within five minutes of expiry; null when signed out.
	public static async Task<string> idToken()
	{
		var now = current;
		if (now == null) return null;
		if (now.expiresAt.timeIntervalSince(new Date()) > 300) return now.idToken;
		return await idTokenForceRefresh().ConfigureAwait(false);
	}

	public static async Task<string> idTokenForceRefresh()
	{
		var now = current;
		if (now == null) return null;
		try
		{
			return adopt(await call("token", new Dictionary<string, object> { ["refreshToken"] = now.refreshToken }, false).ConfigureAwait(false))?.idToken;
		}
		catch (AuthError error) when (error.code == AuthErrorCode.ErrorInvalidCredential)
		{
			// The refresh token was revoked (account deleted, server reset): the user is signed out.
			signOut();
			return null;
		}
	}

	// ---- transport ----

	static AuthError failure(Exception error)
	{
		if (error is AuthError authError) return authError;
		if (error is not Wrapper.HTTPError http) return new AuthError(AuthErrorCode.ErrorNetworkError, error.Message);
		var reason = http.body.TrimStart().StartsWith('{') ? AttributesAcheron.@string(StringAcheron.toAttributes(http.body), "error") : null;
		var code = reason switch
		{
			"INVALID_PHONE_NUMBER" => AuthErrorCode.ErrorInvalidPhoneNumber,
			"INVALID_CODE" => AuthErrorCode.ErrorInvalidVerificationCode,
			"SESSION_EXPIRED" => AuthErrorCode.ErrorSessionExpired,
			"TOO_MANY_ATTEMPTS_TRY_LATER" => AuthErrorCode.ErrorTooManyRequests,
			"INVALID_IDP_RESPONSE" or "INVALID_REFRESH_TOKEN" => AuthErrorCode.ErrorInvalidCredential,
			"CREDENTIAL_ALREADY_IN_USE" => AuthErrorCode.ErrorCredentialAlreadyInUse,
			"email_in_use" => AuthErrorCode.ErrorEmailAlreadyInUse,
			"object-not-found" or "not-found" => AuthErrorCode.ErrorObjectNotFound,
			"permission-denied" or "permission_denied" => AuthErrorCode.ErrorPermissionDenied,
			"unauthenticated" => AuthErrorCode.ErrorUserTokenExpired,
			_ => AuthErrorCode.Undefined,
		};
		return new AuthError(code, reason ?? http.Message);
	}

	static async Task<Dictionary<string, object>> call(string path, Dictionary<string, object> @params, bool authenticated, Wrapper.Method method = Wrapper.Method.post)
	{
		try
		{
			var request = service.buildRequest(path, method, @params) ?? throw new AuthError(AuthErrorCode.Undefined, "invalid Firebase URL");
			if (authenticated)
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await idToken().ConfigureAwait(false)
					?? throw new AuthError(AuthErrorCode.ErrorUserTokenExpired, "not signed in"));
			var bytes = await service.data(request, 30).ConfigureAwait(false);
			return JSON.parse(Encoding.UTF8.GetString(bytes)) as Dictionary<string, object> ?? new Dictionary<string, object>();
		}
		catch (Exception error)
		{
			throw failure(error);
		}
	}

	/// Runs the work off the caller's thread and hands the outcome to the completion on the main queue.
	static void run<T>(Func<Task<T>> work, Action<T, Exception> completion)
	{
		_ = Task.Run(async () =>
		{
			try
			{
				var value = await work().ConfigureAwait(false);
				DispatchQueue.main.async(() => completion?.Invoke(value, null));
			}
			catch (Exception error)
			{
				DispatchQueue.main.async(() => completion?.Invoke(default, failure(error)));
			}
		});
	}

	// ---- Auth ----

	public static void verifyPhoneNumber(string phoneNumber, Action<string, Exception> completion) =>
		run(async () => AttributesAcheron.@string(await call("verifyPhoneNumber", new Dictionary<string, object> { ["phoneNumber"] = phoneNumber }, false), "verificationId"), completion);

	public static void signIn(string verificationID, string verificationCode, Action<string, Exception> completion) =>
		run(async () => adopt(await call("signInWithPhoneNumber", new Dictionary<string, object> { ["verificationId"] = verificationID, ["code"] = verificationCode }, false)).uid, completion);

	public static void signInWithApple(AppleSignIn.Credentials credentials, Action<SignInResult, Exception> completion) =>
		run(async () =>
		{
			var signedIn = adopt(await call("signInWithIdp", new Dictionary<string, object>
			{
				["provider"] = "apple.com", ["idToken"] = credentials.idToken, ["rawNonce"] = credentials.rawNonce,
				["fullName"] = credentials.fullName, ["email"] = credentials.email,
			}, false));
			return new SignInResult(signedIn.uid, signedIn.email, signedIn.displayName);
		}, completion);

	/// Adds a verified phone number to the signed-in (provider) user, or switches to the account that already has it.
	public static void linkPhone(string verificationID, string verificationCode, Action<PhoneLinkOutcome> completion) =>
		run(async () =>
		{
			var json = await call("linkPhone", new Dictionary<string, object> { ["verificationId"] = verificationID, ["code"] = verificationCode }, true);
			var outcome = AttributesAcheron.@string(json, "outcome");
			var signedIn = adopt(json);
			return outcome == "switched" ? (PhoneLinkOutcome)new PhoneLinkOutcome.Switched(signedIn.uid) : new PhoneLinkOutcome.Linked(signedIn.uid);
		}, (outcome, error) => completion(outcome ?? new PhoneLinkOutcome.Failed(error)));

	/// <summary>
	/// No server reason maps to ErrorAppNotAuthorized in failure, so this stub never gives
	/// appNotAuthorized, though Firebase Auth can report it.
	/// </summary>
	public static PhoneAuthErrorKind phoneAuthErrorKind(Exception error) => (error as AuthError)?.code switch
	{
		AuthErrorCode.ErrorNetworkError => PhoneAuthErrorKind.network,
		AuthErrorCode.ErrorTooManyRequests => PhoneAuthErrorKind.tooManyRequests,
		AuthErrorCode.ErrorAppNotAuthorized => PhoneAuthErrorKind.appNotAuthorized,
		AuthErrorCode.ErrorSessionExpired => PhoneAuthErrorKind.sessionExpired,
		AuthErrorCode.ErrorInvalidVerificationCode => PhoneAuthErrorKind.invalidCode,
		_ => PhoneAuthErrorKind.other,
	};

	public static bool isCredentialAlreadyInUse(Exception error) => (error as AuthError)?.code == AuthErrorCode.ErrorCredentialAlreadyInUse;

	public static bool emailVerificationEmailAlreadyInUse(Exception error) => (error as AuthError)?.code == AuthErrorCode.ErrorEmailAlreadyInUse;

	// ---- Firestore users/{uid} ----

	static async Task<Dictionary<string, object>> userDoc(string uid)
	{
		try
		{
			return await call("users/" + uid, null, true, Wrapper.Method.get).ConfigureAwait(false);
		}
		catch (AuthError error) when (error.code == AuthErrorCode.ErrorObjectNotFound)
		{
			return null;
		}
	}

	/// The document, or null when it is missing or can't be read.
	public static void fetchUserDoc(string uid, Action<Dictionary<string, object>> completion) =>
		run(() => userDoc(uid), (doc, _) => completion(doc));

	/// <summary>
	/// This makes the same request as fetchUserDoc because this stub keeps no local cache, whereas
	/// Firestore's default read may answer from its cache when the server can't be reached.
	/// </summary>
	public static void fetchUserDocFromServer(string uid, Action<Dictionary<string, object>> completion) => fetchUserDoc(uid, completion);

	/// Snapshot listener: the document as it stands, then each change (polled once a second) until removed.
	public static UserDocListener observeUserDoc(string uid, Action<Dictionary<string, object>> listener)
	{
		var handle = new UserDocListener();
		_ = Task.Run(async () =>
		{
			string last = null;
			while (!handle.token.IsCancellationRequested)
			{
				try
				{
					var doc = await userDoc(uid).ConfigureAwait(false);
					var text = doc == null ? "null" : JSON.stringify(doc, false);
					if (text != last && !handle.token.IsCancellationRequested)
					{
						last = text;
						DispatchQueue.main.async(() => { if (!handle.token.IsCancellationRequested) listener(doc); });
					}
				}
				catch (AuthError) { }
				try { await Task.Delay(1000, handle.token).ConfigureAwait(false); } catch (TaskCanceledException) { }
			}
		});
		return handle;
	}

	/// Merges the fields into the document; a null value deletes its field.
	public static async Task updateUserDoc(string uid, Dictionary<string, object> fields) =>
		await call("users/" + uid, fields, true).ConfigureAwait(false);

	// ---- Storage ----

	static string contentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
	{
		".m4a" => "audio/m4a", ".mp3" => "audio/mpeg", ".wav" => "audio/wav", ".aac" => "audio/aac", ".ogg" => "audio/ogg",
		".flac" => "audio/flac", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", _ => "application/octet-stream",
	};

	/// Uploads a local file to the storage path and returns that path.
	static async Task<string> upload(string localPath, string storagePath, string type, Action<double> progress = null)
	{
		var bytes = await File.ReadAllBytesAsync(localPath.StartsWith("file:") ? new Uri(localPath).LocalPath : localPath).ConfigureAwait(false);
		// Progress comes only as 0 here and as 1 after the server answers, unlike a Firebase
		// Storage upload task, which reports its bytes as they are sent.
		progress?.Invoke(0);
		try
		{
			var request = new HttpRequestMessage(HttpMethod.Post, service.baseURL.Trim('/') + "/storage/upload?path=" + Uri.EscapeDataString(storagePath))
			{
				Content = new ByteArrayContent(bytes),
			};
			request.Content.Headers.ContentType = new MediaTypeHeaderValue(type);
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await idToken().ConfigureAwait(false)
				?? throw new AuthError(AuthErrorCode.ErrorUserTokenExpired, "not signed in"));
			await service.data(request, 120).ConfigureAwait(false);
		}
		catch (Exception error)
		{
			throw failure(error);
		}
		progress?.Invoke(1);
		return storagePath;
	}

	static string owned(string folder, string localPath) =>
		$"{userId ?? throw new AuthError(AuthErrorCode.ErrorUserTokenExpired, "not signed in")}/{folder}/{StringAcheron.uuid()}{Path.GetExtension(localPath)}";

	public static void uploadChatMedia(string localPath, string folder, string fileName, string contentType, Action<double> progress, Action<string, Exception> completion) =>
		run(() => upload(localPath, folder + fileName, contentType, progress), completion);

	public static void uploadAudio(string localPath, Action<string, Exception> completion) =>
		run(() => upload(localPath, owned("voice-clones", localPath), contentType(localPath)), completion);

	public static void uploadCallAudio(string localPath, string type, Action<string, Exception> completion) =>
		run(() => upload(localPath, owned("call-audio", localPath), type), completion);

	public static void uploadIntroRecording(string localPath, IntroductionScope scope, Action<string, Exception> completion) =>
		run(() => upload(localPath, owned("intro-recordings/" + scope.apiValue + (scope.contactId is { } contact ? "/" + contact.ToLowerInvariant() : ""), localPath), contentType(localPath)), completion);

	/// A URL anyone can fetch the object from, or null.
	public static void downloadURL(string path, Action<Uri> completion) =>
		run(async () => AttributesAcheron.@string(await call("storage/downloadURL", new Dictionary<string, object> { ["path"] = path }, true, Wrapper.Method.get), "url"),
			(url, _) => completion(url != null && Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null));

	public static void deleteChatMedia(string path, Action<Exception> completion) =>
		run(async () => await call("storage/delete", new Dictionary<string, object> { ["path"] = path }, true), (_, error) => completion?.Invoke(error));
}

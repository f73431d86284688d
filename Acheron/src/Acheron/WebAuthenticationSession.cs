using System;
using Windows.System;

namespace Acheron;

/// <summary>
/// Sends the user to an authorization page in the system browser and completes when the app
/// receives the redirect back: a URL with the session's callback scheme, and its host when one
/// was given.
/// </summary>
public class WebAuthenticationSession
{
	readonly System.Uri url;               // the authorization page
	readonly string callbackURLScheme;     // the matching rule: scheme, and host when given
	readonly string callbackURLHost;
	System.Action<System.Uri, Exception> completionHandler;

	// Only one session runs at a time: starting a second cancels the first.
	static WebAuthenticationSession pending;

	public bool prefersEphemeralWebBrowserSession;

	/// <summary>completionHandler fires at most once, when the session ends.</summary>
	public WebAuthenticationSession(System.Uri url, string callbackURLScheme,
		System.Action<System.Uri, Exception> completionHandler, string callbackURLHost = null)
	{
		this.url = url;
		this.callbackURLScheme = callbackURLScheme;
		this.callbackURLHost = callbackURLHost;
		this.completionHandler = completionHandler;
	}

	/// <summary>Opens the page in the system browser and waits for its redirect.</summary>
	public bool start()
	{
		if(completionHandler == null) return false; // no-op once the session has finished
		// Cancelling the old session reports canceledLogin to its handler before this one takes
		// over.
		pending?.cancel();
		pending = this;
		launch();
		return true;
	}

	/// <summary>Opens the authorization page; a page that cannot be opened ends the session at once.</summary>
	async void launch()
	{
		// Through the platform's URI launcher, so the page opens in the user's own browser.
		bool opened;
		try { opened = await Launcher.LaunchUriAsync(url); } catch(Exception) { opened = false; }
		// Nothing to hand off to ends the session rather than leaving the caller waiting.
		if(!opened && pending == this)
			finish(null, new WebAuthenticationSessionError(WebAuthenticationSessionError.Code.presentationContextInvalid));
	}

	public void cancel() => finish(null, new WebAuthenticationSessionError(WebAuthenticationSessionError.Code.canceledLogin));

	void finish(System.Uri callbackURL, Exception error)
	{
		// Clearing pending first means a handler that starts a new session is not undone
		// afterwards.
		if(pending == this) pending = null;
		var callback = completionHandler;
		// The handler is cleared before being called, so re-entrant cancel or handle calls find
		// nothing to invoke.
		completionHandler = null; // no-op once the session has finished
		callback?.Invoke(callbackURL, error);
	}

	/// <summary>True when the URL belonged to the running session: that session's scheme match
	/// is its own completion rule, so a URL this returns false on is the app's to open, and
	/// one this returns true on must not be opened by the caller either.</summary>
	public static bool handle(System.Uri url)
	{
		// Scheme and host compare without case, since URI schemes and hosts are case-insensitive.
		if(pending is not {} session
			|| !string.Equals(url.Scheme, session.callbackURLScheme, System.StringComparison.OrdinalIgnoreCase)
			|| (session.callbackURLHost != null && !string.Equals(url.Host, session.callbackURLHost, System.StringComparison.OrdinalIgnoreCase)))
			return false;
		session.finish(url, null);
		return true;
	}
}

/// <summary>Why a session ended without a callback URL.</summary>
public class WebAuthenticationSessionError : Exception
{
	public enum Code { canceledLogin, presentationContextInvalid }
	public readonly Code code;

	public WebAuthenticationSessionError(Code code) : base(code.ToString()) => this.code = code;
}

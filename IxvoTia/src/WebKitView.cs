using System.Reflection;
using System.Runtime.InteropServices;
using WebKit;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;

namespace IxvoTia;

/// Reaches the WebKitGTK view behind a WebView2 on the GTK head, for what the WebView2 there does
/// not offer: a chrome.webview bridge, HTML loaded under a base URL, messages posted into the page
/// and interception of navigations.
public static class WebKitView
{
	const string library = "libwebkit2gtk-4.1.so.0";

	/// Private members of the WebView2 implementation: the native view, and the task that creates it.
	static readonly FieldInfo? nativeField = typeof(CoreWebView2).GetField("_nativeWebView", BindingFlags.Instance | BindingFlags.NonPublic);
	/// <summary>
	/// These are located by name through reflection, so either may be null and every use allows for
	/// that.
	/// </summary>
	static readonly MethodInfo? nativeReady = typeof(CoreWebView2).GetMethod("EnsureNativeWebViewAsync", BindingFlags.Instance | BindingFlags.NonPublic);

	/// Installs chromeWebView at the start of each top-level document the view loads.
	public static Task bridgeChromeWebView(this WebView2 web) => onGTK(web, view =>
	{
		// WebKitGTK#'s UserScript is an empty struct without a constructor, so the script is made and added
		// through the native API.
		nint script = webkit_user_script_new(chromeWebView, UserContentInjectedFrames.TopFrame, UserScriptInjectionTime.Start, 0, 0);
		webkit_user_content_manager_add_script(view.UserContentManager.Handle, script);
		webkit_user_script_unref(script);
	});

	/// Gives the page a chrome.webview object like WebView2's: postMessage goes out through the
	/// unoWebView message handler, and messages posted in reach its "message" listeners.
	const string chromeWebView = """
		(() => {
		  if (window.chrome?.webview) return;
		  const listeners = [];
		  window.chrome = Object.assign(window.chrome || {}, { webview: {
		    postMessage: message => window.webkit.messageHandlers.unoWebView.postMessage(message),
		    addEventListener: (type, listener) => { if (type === 'message') listeners.push(listener); },
		    removeEventListener: (type, listener) => { const i = listeners.indexOf(listener); if (i >= 0) listeners.splice(i, 1); },
		  }});
		  window.__daltaliaWebViewMessage = data => listeners.forEach(listener => listener({ data }));
		})();
		""";

	[DllImport(library)]
	static extern nint webkit_user_script_new(string source, UserContentInjectedFrames injectedFrames, UserScriptInjectionTime injectionTime, nint allowList, nint blockList);

	[DllImport(library)]
	static extern void webkit_user_content_manager_add_script(nint manager, nint script);

	[DllImport(library)]
	static extern void webkit_user_script_unref(nint script);

	[DllImport(library)]
	static extern nint webkit_navigation_policy_decision_get_navigation_action(nint decision);

	[DllImport(library)]
	static extern nint webkit_navigation_action_get_request(nint action);

	[DllImport(library)]
	static extern nint webkit_uri_request_get_uri(nint request);

	/// <summary>
	/// Reaches two levels of private fields: the native view held by CoreWebView2, then the WebKit
	/// widget inside it.
	/// </summary>
	static WebKit.WebView? webkit(WebView2 web) => nativeField?.GetValue(web.CoreWebView2)?
		.GetType().GetField("_webview", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(nativeField.GetValue(web.CoreWebView2)) as WebKit.WebView;

	/// Waits for the native view to exist, then runs work on it from GTK's main loop.
	static async Task onGTK(WebView2 web, Action<WebKit.WebView> work)
	{
		// The native view may not exist yet; awaiting its creation task first keeps webkit from
		// returning null too early.
		if (nativeReady?.Invoke(web.CoreWebView2, null) is Task native)
			await native;
		WebKit.WebView view = webkit(web) ?? throw new InvalidOperationException("No WebKit view behind the WebView2.");
		// Continuations run asynchronously so the awaiting code does not resume inside the GTK
		// idle callback.
		System.Threading.Tasks.TaskCompletionSource done = new(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
		// WebKit objects are only touched on GTK's main loop; returning false runs the callback
		// once.
		GLib.Idle.Add(() =>
		{
			try { work(view); done.SetResult(); }
			catch (Exception exception) { done.SetException(exception); }
			return false;
		});
		await done.Task;
	}

	/// Loads html as though it were served from url.
	public static Task loadHTML(this WebView2 web, string html, string url) => onGTK(web, view =>
	{
		view.LoadHtml(html, url);
	});

	/// Delivers json to the page's chrome.webview message listeners.
	public static Task postWebMessage(this WebView2 web, string json) => onGTK(web, view =>
	{
		// json is pasted in as a JavaScript expression, so it must be a complete value; the
		// optional call does nothing if the bridge script is not installed.
		view.RunJavascript("window.__daltaliaWebViewMessage?.(" + json + ")", null, null);
	});

	/// Lets stop veto a navigation by its URL. A stopped navigation is cancelled; one that would
	/// open a new window is loaded in this view instead.
	public static Task interceptNavigation(this WebView2 web, Func<string, bool> stop) => onGTK(web, view =>
	{
		view.DecidePolicy += [GLib.ConnectBefore] (_, args) =>
		{
			if (args.DecisionType is not (PolicyDecisionType.NavigationAction or PolicyDecisionType.NewWindowAction))
				return;

			// The request URI is read through the native API from the decision handle; a null
			// result becomes an empty string.
			string uri = Marshal.PtrToStringUTF8(webkit_uri_request_get_uri(webkit_navigation_action_get_request(webkit_navigation_policy_decision_get_navigation_action(args.Decision.Handle)))) ?? "";
			bool newWindow = args.DecisionType == PolicyDecisionType.NewWindowAction;
			bool stopped = stop(uri);
			if (!stopped && !newWindow)
				return;

			args.Decision.Ignore();
			// Returning true tells WebKit the decision is already made, so its default handling
			// does not run.
			args.RetVal = true;
			if (!stopped)
				view.LoadUri(uri);
		};
	});
}

// Stand-in for Uno Platform's X11 WebView extension (package Uno.WinUI.WebView.Skia.X11, assembly Uno.UI.WebView.X11),
// which the package registry here does not serve. Uno's CoreWebView2 makes its native view through the provider
// registered below; Acheron's GtkThread runs the static constructor (GTK on a thread of its own, with its main loop)
// and reads _initException; the program's WebKitView reaches the WebKitGTK view through _webview. The page shows in a
// GTK window of its own, which Uno's X11 host (native element hosting) places over the WebView2's area of the
// program's window; it is closed when the WebView2 goes away. WEBVIEW_HOSTS (host=baseURL, comma-separated) loads the
// pages of a named host from another address, path and query kept, such as Apple's from the stand-in server.
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Uno.Foundation.Extensibility;
using Uno.UI.NativeElementHosting;
using Uno.UI.Xaml.Controls;
using Uno.Web.WebView2.Core;

[assembly: ApiExtension(typeof(INativeWebViewProvider), typeof(Uno.UI.WebView.Skia.X11.X11NativeWebViewProvider))]

namespace Uno.UI.WebView.Skia.X11;

// Made with its owner, the CoreWebView2, whose template presenter gets the native view.
internal sealed class X11NativeWebViewProvider(CoreWebView2 owner) : INativeWebViewProvider
{
	INativeWebView INativeWebViewProvider.CreateNativeWebView(ContentPresenter presenter) => new X11NativeWebView(owner, presenter);
}

internal sealed class X11NativeWebView : ICleanableNativeWebView
{
	const string webkit = "libwebkit2gtk-4.1.so.0";
	static Exception _initException;

	readonly CoreWebView2 owner;
	readonly ContentPresenter presenter;
	readonly DispatcherQueue ui = DispatcherQueue.GetForCurrentThread();
	// Touched on GTK's thread only; null once closed.
	Gtk.Window window;
	WebKit.WebView _webview;
	bool failed;
	LoadFailedCallback loadFailed;
	string title = "";

	// .NET's handlers of SIGBUS and SIGSEGV (its NullReferenceException), kept before WebKit starts: JavaScriptCore puts
	// its own before them at the first navigation and breaks them (a crash at the next null reference). They are put
	// back after each piece of work on WebKit; no script runs in this process, so JavaScriptCore needs none of them.
	static readonly (int signal, byte[] action)[] dotnetHandlers = [(7, new byte[256]), (11, new byte[256])];

	static void keepDotnetHandlers()
	{
		foreach (var (signal, action) in dotnetHandlers) sigaction(signal, action, null);
	}

	// GTK's main loop runs on a thread of its own; what stopped it is kept.
	static X11NativeWebView()
	{
		foreach (var (signal, action) in dotnetHandlers) sigaction(signal, null, action);
		var ready = new ManualResetEventSlim();
		new Thread(() =>
		{
			try
			{
				string[] args = [];
				if (!Gtk.Application.InitCheck("Uno.UI.WebView.X11", ref args))
					_initException = new InvalidOperationException("GTK could not open the display.");
			}
			catch (Exception e) { _initException = e; }
			ready.Set();
			if (_initException == null) Gtk.Application.Run();
		}) { IsBackground = true, Name = "GTK" }.Start();
		ready.Wait();
	}

	public X11NativeWebView(CoreWebView2 owner, ContentPresenter presenter)
	{
		this.owner = owner;
		this.presenter = presenter;
		// Made on GTK's thread before this returns: callers read _webview at once.
		var made = new TaskCompletionSource<nint>();
		GLib.Idle.Add(() =>
		{
			try { made.SetResult(create()); }
			catch (Exception e) { made.SetException(e); }
			return false;
		});
		// Uno's X11 host reparents the window into the program's window and keeps it over the presenter.
		presenter.Content = new X11NativeWindow(made.Task.GetAwaiter().GetResult());
	}

	// The WebKit view in a window of its own; returns the window's X id.
	nint create()
	{
		_webview = new WebKit.WebView();
		_webview.LoadChanged += (_, args) =>
		{
			var uri = _webview.Uri;
			if (args.LoadEvent == WebKit.LoadEvent.Started)
			{
				failed = false;
				post(() =>
				{
					owner.RaiseNavigationStarting(address(uri), out var cancel);
					if (cancel) gtk(view => view.StopLoading());
				});
			}
			else if (args.LoadEvent == WebKit.LoadEvent.Finished && !failed)
			{
				var (back, forward, status) = (_webview.CanGoBack(), _webview.CanGoForward(), (int)(_webview.MainResource?.Response?.StatusCode ?? 200));
				post(() =>
				{
					owner.SetHistoryProperties(back, forward);
					owner.RaiseHistoryChanged();
					owner.RaiseNavigationCompleted(address(uri), true, status, CoreWebView2WebErrorStatus.Unknown);
				});
			}
		};
		// Connected natively, before WebKit's own handler: the binding cannot pass the signal's GError.
		loadFailed = (_, _, failing, _, _) =>
		{
			failed = true;
			var uri = Marshal.PtrToStringUTF8(failing);
			post(() => owner.RaiseNavigationCompleted(address(uri), false, 0, CoreWebView2WebErrorStatus.Unknown));
			return false;
		};
		g_signal_connect_data(_webview.Handle, "load-failed", loadFailed, 0, 0, 0);
		_webview.AddNotification("title", (_, _) =>
		{
			title = _webview.Title ?? "";
			post(owner.OnDocumentTitleChanged);
		});
		// A popup (override-redirect) window, so that no window manager takes it before Uno's host does.
		window = new Gtk.Window(Gtk.WindowType.Popup);
		window.Add(_webview);
		window.ShowAll();
		return gdk_x11_window_get_xid(window.Window.Handle);
	}

	static Uri address(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var parsed) ? parsed : null;

	// CoreWebView2 is told on the UI thread.
	void post(Action action) => ui.TryEnqueue(() => action());

	// WebKit is touched on GTK's thread only, and not once closed.
	void gtk(Action<WebKit.WebView> work) => GLib.Idle.Add(() =>
	{
		if (window != null) work(_webview);
		keepDotnetHandlers();
		return false;
	});

	public string DocumentTitle => title;

	public void GoBack() => gtk(view => view.GoBack());

	public void GoForward() => gtk(view => view.GoForward());

	public void Stop() => gtk(view => view.StopLoading());

	public void Reload() => gtk(view => view.Reload());

	public void ProcessNavigation(Uri uri)
	{
		var target = mapped(uri);
		gtk(view => view.LoadUri(target));
	}

	// A host named in WEBVIEW_HOSTS is loaded from its base URL instead.
	static string mapped(Uri uri)
	{
		foreach (var entry in (Environment.GetEnvironmentVariable("WEBVIEW_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
			if (entry.Split('=', 2) is [var host, var baseURL] && uri.Host.Equals(host.Trim(), StringComparison.OrdinalIgnoreCase))
				return baseURL.Trim().TrimEnd('/') + uri.PathAndQuery;
		return uri.AbsoluteUri;
	}

	public void ProcessNavigation(string html) => gtk(view => view.LoadHtml(html, null));

	public void ProcessNavigation(HttpRequestMessage httpRequestMessage) { }

	// The script runs; its value is not read back ("null"): reading it would start JavaScriptCore in this process, whose
	// signal handlers break .NET's (a crash).
	public Task<string> ExecuteScriptAsync(string script, CancellationToken token)
	{
		gtk(view => webkit_web_view_evaluate_javascript(view.Handle, script, -1, 0, 0, 0, 0, 0));
		return Task.FromResult("null");
	}

	public Task<string> InvokeScriptAsync(string script, string[] arguments, CancellationToken token) => Task.FromResult<string>(null);

	public void SetScrollingEnabled(bool isScrollingEnabled) { }

	public void OnLoaded() { }

	// Uno's host lets go of the window, then GTK closes it (Dispose, not Destroy: GtkSharp's reference on a toplevel is
	// GTK's own, which Destroy alone drops twice).
	public void OnUnloaded()
	{
		presenter.Content = null;
		GLib.Idle.Add(() =>
		{
			window?.Dispose();
			window = null;
			return false;
		});
	}

	delegate bool LoadFailedCallback(nint view, int loadEvent, nint failingUri, nint error, nint data);

	[DllImport("libgobject-2.0.so.0")]
	static extern ulong g_signal_connect_data(nint instance, string signal, LoadFailedCallback handler, nint data, nint destroy, int flags);

	[DllImport(webkit)]
	static extern void webkit_web_view_evaluate_javascript(nint view, string script, nint length, nint world, nint sourceUri, nint cancellable, nint callback, nint data);

	[DllImport("libc")]
	static extern int sigaction(int signal, byte[] action, byte[] old);

	[DllImport("libgdk-3.so.0")]
	static extern nint gdk_x11_window_get_xid(nint window);
}

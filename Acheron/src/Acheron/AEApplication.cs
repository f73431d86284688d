using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.XamlTypeInfo;

namespace Acheron;

/// <summary>
/// Application base: loads the control resources, opens the window, logs unhandled
/// exceptions and hands the window to the subclass.
/// </summary>
public abstract class AEApplication: Application, IXamlMetadataProvider
{
	protected Window window;

	public IXamlType GetXamlType(Type type) => metadata.GetXamlType(type);
	public IXamlType GetXamlType(string fullName) => metadata.GetXamlType(fullName);
	public XmlnsDefinition[] GetXmlnsDefinitions() => metadata.GetXmlnsDefinitions();

	private readonly XamlControlsXamlMetaDataProvider metadata = new();

	protected AEApplication()
	{
		// Exceptions on the UI thread and ones raised elsewhere in the process are both logged;
		// neither handler marks them as handled.
		UnhandledException += (_, e) => {
			// An escaping exception is logged with its stack to show where it came from.

			Log.print($"unhandled: {e.Exception}");
		};
		AppDomain.CurrentDomain.UnhandledException += (_, e) =>
			Log.print($"unhandled: {e.ExceptionObject}");
	}

	protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
	{
		Resources.MergedDictionaries.Add(new XamlControlsResources());
		// The dispatcher is taken here, on the UI thread, so other code can get back onto that
		// thread.
		AcheronApp.dispatcher = DispatcherQueue.GetForCurrentThread();
		window = new Window();
		window.Closed += (_, _) => {
			// Closing the window ends the app; should shutdown stall, the process is
			// killed after five seconds.
			AcheronApp.closed = true;
			// The timer runs on a background thread so it never holds the process open; if
			// shutdown finishes first, it dies with it.
			new Thread(() => {
				Thread.Sleep(5000);
				Process.GetCurrentProcess().Kill();
			}) { IsBackground = true }.Start();
		};
		var implementation = new AEWindow(window);
		// The subclass gets the window before activation, so its content is in place when the
		// window first shows.
		launched(implementation);
		window.Activate();
	}

	static bool comReady;

	public static void initializeCOM()
	{
		// Repeated calls return after the first.
		if (comReady) {
			return;
		}
		comReady = true;
	}

	protected abstract void launched(AEWindow window);

	public static void run(Func<AEApplication> create)
	{
		initializeCOM();
		LinuxHost.run(create);
		// Exits with code 0 once the host's run returns.
		Environment.Exit(0);
	}
}

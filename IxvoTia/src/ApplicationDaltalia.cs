using System;
using Microsoft.UI.Xaml;

namespace IxvoTia;

public static class ApplicationDaltalia
{
	// Opens the URL in-app through the web presenter; `from` and `title` are
	// passed along to it.
	public static void openDaltalia(Uri url, Microsoft.UI.Xaml.UIElement from = null, string title = null) =>
		MitraWebPresenter.open(url, from, title);

	// Opens the system settings for the given target, the app's own by default.
	public static void openAppSettings(AppSettingsTarget target = AppSettingsTarget.app) =>
		SystemSettings.open(target);
}

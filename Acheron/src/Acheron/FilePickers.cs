using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Tmds.DBus.Protocol;

using Windows.Storage;
using Windows.Storage.Pickers;

namespace Acheron;

// Registers file pickers on Linux under X11 in place of Uno's own; the picker extension
// interfaces are implemented by these proxies, which choose through the XDG desktop portal
// where it is available and otherwise show a GTK dialog.
public partial class FilePickers: DispatchProxy
{
	object owner; // Uno's FileOpenPicker/FileSavePicker/FolderPicker.
	Func<object> portalPicker; // Uno's own picker extension, used for saving when the portal is available.

	/// <summary>
	/// This is a shared task, so later callers await the same lookup instead of querying the bus
	/// again.
	/// </summary>
	static Task<bool> portalFound;

	// Looks the portal up once and remembers the answer.
	static Task<bool> portalAvailable() =>
		portalFound ?? (portalFound = findPortal());

	// Whether the portal offers version 3 or later of its file chooser, within five seconds.
	static async Task<bool> findPortal()
	{
		try
		{
			var version = await Bus.property("org.freedesktop.portal.Desktop",
				"/org/freedesktop/portal/desktop", "org.freedesktop.portal.FileChooser", "version", true)
				.WaitAsync(TimeSpan.FromSeconds(5));
			// A version that is missing, not a UInt32, or below 3 counts as no portal.
			return version is { Type: VariantValueType.UInt32 } number && number.GetUInt32() >= 3;
		}
		catch (TimeoutException)
		{
			// Only the timeout is turned into false here. Other failures are left to the caller of
			// the task.
			return false;
		}
	}

	// Shows the chooser through the XDG desktop portal, over the session bus.
	// Returns null if the portal cannot be reached, so that the GTK dialog is used instead.
	async Task<string[]> openThroughPortal(Kind kind)
	{
		var bus = await Bus.session;
		if (bus == null || bus.UniqueName is not string name) return null;

		var token = $"mitra{Random.Shared.NextInt64()}";
		// The portal derives the request path from the caller's unique bus name without its
		// leading colon and with dots turned into underscores, so ":1.42" becomes "1_42". The last
		// segment must be the same token that is sent as handle_token.
		var portalPath = $"/org/freedesktop/portal/desktop/request/{name[1..].Replace('.', '_')}/{token}";
		var chosen = new TaskCompletionSource<string[]>(TaskCreationOptions.RunContinuationsAsynchronously);

		var match = new MatchRule
		{
			Type = MessageType.Signal, Path = portalPath,
			Interface = "org.freedesktop.portal.Request", Member = "Response"
		};
		try
		{
			// The match is added before OpenFile is called, so a Response that arrives quickly is
			// not missed. It is removed when the using block ends.
			using (await bus.AddMatchAsync(match, (Message message, object _) =>
			{
				var reader = message.GetBodyReader();
				uint response = reader.ReadUInt32();
				var results = reader.ReadDictionaryOfStringToVariantValue();
				// A response code of 0 means the user accepted. Any other code, or a result with
				// no "uris", gives an empty array, which counts as a cancel.
				return response == 0 && results.TryGetValue("uris", out var uris) ? uris.GetArray<string>() : [];
			}, (Exception error, string[] uris, object _, object _) =>
				chosen.TrySetResult(error == null ? [..uris.Select(uri => new Uri(uri).LocalPath)] : []),
				ObserverFlags.None, null, null, false))
			{
				// Only the Response signal ends the wait, so this waits as long as the chooser is
				// open.
				await bus.CallMethodAsync(openFile(bus, kind, token));
				return await chosen.Task;
			}
		}
		catch (DBusExceptionBase error)
		{
			Log.print($"FilePickers: {error.Message}");
			return null;
		}
	}

	MessageBuffer openFile(DBusConnection bus, Kind kind, string token)
	{
		var writer = bus.GetMessageWriter();
		writer.WriteMethodCallHeader(
			"org.freedesktop.portal.Desktop", "/org/freedesktop/portal/desktop",
			"org.freedesktop.portal.FileChooser", "OpenFile", "ssa{sv}");

		// Embedded in the application's window, so that the portal presents the chooser over it.
		var window = AEWindow.current?.native?.window;
		nint parent = window ?? IntPtr.Zero;
		// An empty string tells the portal there is no parent window. Otherwise the X11 window id
		// goes in hex, as in "x11:3A00007".
		writer.WriteString(parent == IntPtr.Zero ? "" : $"x11:{parent:X}");

		writer.WriteString(title(kind));
		var options = writer.WriteDictionaryStart();
		writer.WriteDictionaryEntryStart(); writer.WriteString("handle_token"); writer.WriteVariantString(token);
		writer.WriteDictionaryEntryStart(); writer.WriteString("accept_label"); writer.WriteVariantString(accept(kind));
		writer.WriteDictionaryEntryStart(); writer.WriteString("multiple"); writer.WriteVariantBool(kind == Kind.openMany);
		writer.WriteDictionaryEntryStart(); writer.WriteString("directory"); writer.WriteVariantBool(kind == Kind.folder);
		// Only the first filter group is sent. For open and folder pickers, filters() yields at
		// most one group.
		if (filters().FirstOrDefault() is (string label, string[] patterns) group)
		{
			writer.WriteDictionaryEntryStart(); writer.WriteString("filters"); writer.WriteSignature("a(sa(us))");
			var array = writer.WriteArrayStart(DBusType.Struct);
			filter(ref writer, label, patterns);
			writer.WriteArrayEnd(array);
			writer.WriteDictionaryEntryStart(); writer.WriteString("current_filter"); writer.WriteSignature("(sa(us))");
			filter(ref writer, label, patterns);
		}
		// The portal's `current_folder` option is a NUL-terminated byte array.
		writer.WriteDictionaryEntryStart(); writer.WriteString("current_folder"); writer.WriteSignature("ay");
		var folder = Encoding.UTF8.GetBytes(start());
		// The new array is zero-filled, so its last byte is the NUL terminator that the portal
		// expects.
		var value = new byte[folder.Length + 1];
		folder.CopyTo(value, 0);
		writer.WriteArray(value);
		writer.WriteDictionaryEnd(options);

		var message = writer.CreateMessage();
		// The message is created before the writer is disposed, because the writer's buffer is not
		// usable afterwards.
		writer.Dispose();
		return message;
	}

	static void filter(ref MessageWriter writer, string label, string[] patterns)
	{
		// Each file-type filter is a struct of (user-visible label, array of pattern
		// structs); each pattern struct is (type code, pattern text) and type code 0 is
		// a shell glob.
		writer.WriteStructureStart();
		writer.WriteString(label);
		var array = writer.WriteArrayStart(DBusType.Struct);
		foreach (var pattern in patterns)
		{
			writer.WriteStructureStart();
			writer.WriteUInt32(0);
			writer.WriteString(pattern);
		}
		writer.WriteArrayEnd(array);
	}

	async Task<string[]> choose(Kind kind)
	{
		// Saving never goes through openThroughPortal. When the portal is present, file() hands
		// saving to Uno's extension.
		if (kind != Kind.save && await portalAvailable() && await openThroughPortal(kind) is string[] picked) return picked;

		if (!GtkThread.available)
		{
			new Alert(StringAcheron.get_localized("Can't Open a File Chooser"), StringAcheron.get_localized(
				"Install xdg-desktop-portal-gtk to choose files."), Alert.Style.alert)
				.addAction(StringAcheron.get_localized("OK"), Alert.ActionStyle.cancel, null).present();
			return null;
		}

		var request = new Request(kind, title(kind), accept(kind), StringAcheron.get_localized("Cancel"), start(),
			owner is FileSavePicker save && save.SuggestedFileName is { Length: > 0 }
				? withExtension(save.SuggestedFileName) : null,
			[..filters()], AEWindow.current?.native?.window ?? IntPtr.Zero);

		var chosen = new TaskCompletionSource<string[]>(TaskCreationOptions.RunContinuationsAsynchronously);
		// A failure in running on the GTK thread gives an empty result rather than null, so no
		// alert is shown.
		try { await GtkThread.run(() => present(request, chosen)); }
		catch (Exception error)
		{
			Log.print($"FilePickers: {error.Message}");
			return [];
		}

		string[] paths = await chosen.Task;
		// Paths chosen in the GTK save dialog get the default extension as well.
		return kind == Kind.save ? [.. paths.Select(withExtension)] : paths;
	}

	static void present(Request request, TaskCompletionSource<string[]> chosen)
	{
		var dialog = new Gtk.FileChooserDialog(request.title, null,
			request.kind == Kind.folder ? Gtk.FileChooserAction.SelectFolder
				: request.kind == Kind.save ? Gtk.FileChooserAction.Save : Gtk.FileChooserAction.Open,
			request.cancel, Gtk.ResponseType.Cancel, request.accept, Gtk.ResponseType.Accept)
			{ SelectMultiple = request.kind == Kind.openMany, DoOverwriteConfirmation = true };
		dialog.Modal = true;
		dialog.DefaultResponse = Gtk.ResponseType.Accept;
		dialog.SetCurrentFolder(request.folder);
		if (request.name is not null) dialog.CurrentName = request.name;
		foreach ((var label, var patterns) in request.filters)
		{
			var filter = new Gtk.FileFilter { Name = label };
			foreach (var pattern in patterns) filter.AddPattern(pattern);
			dialog.AddFilter(filter);
		}

		// A foreign GDK window for the application's X11 window, so that the dialog can be
		// made transient for it; it is released when the dialog closes.
		nint parent = IntPtr.Zero;
		dialog.Response += (_, args) =>
		{
			// Both sides are cast to int so the response id is compared by value.
			chosen.TrySetResult((int)args.ResponseId == (int)Gtk.ResponseType.Accept
				? dialog.Filenames : Array.Empty<string>());
			dialog.Destroy();
			// The foreign window is released only after the dialog is destroyed, since the dialog
			// refers to it until then.
			if (parent != IntPtr.Zero) g_object_unref(parent);
		};
		// The dialog is realized first so that dialog.Window exists before it is made transient.
		dialog.Realize();
		if (request.parent != IntPtr.Zero)
		{
			parent = gdk_x11_window_foreign_new_for_display(gdk_display_get_default(), request.parent);
			if (parent != IntPtr.Zero) gdk_window_set_transient_for(dialog.Window.Handle, parent);
		}
		dialog.Present();
	}

	/// <summary>
	/// Only an open picker's commit text is used as the title. Other pickers get a fixed title for
	/// their kind.
	/// </summary>
	string title(Kind kind) => owner is FileOpenPicker { CommitButtonText: { Length: > 0 } label } ? label
		: kind == Kind.folder ? StringAcheron.get_localized("Choose a Folder")
		: kind == Kind.save ? StringAcheron.get_localized("Save") : StringAcheron.get_localized("Open");

	PickerLocationId location => owner switch
	{
		FileOpenPicker open => open.SuggestedStartLocation,
		FileSavePicker save => save.SuggestedStartLocation,
		FolderPicker folder => folder.SuggestedStartLocation,
		_ => PickerLocationId.Unspecified,
	};

	static string folder(Environment.SpecialFolder folder) =>
		Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);

	static string home => folder(Environment.SpecialFolder.UserProfile);

	static string place(PickerLocationId location) => location switch
	{
		PickerLocationId.Desktop => folder(Environment.SpecialFolder.DesktopDirectory),
		PickerLocationId.Downloads => Environment.GetEnvironmentVariable("XDG_DOWNLOAD_DIR") is { Length: > 0 } saved
			? saved : Path.Combine(home, "Downloads"),
		PickerLocationId.DocumentsLibrary => folder(Environment.SpecialFolder.MyDocuments),
		PickerLocationId.MusicLibrary => folder(Environment.SpecialFolder.MyMusic),
		PickerLocationId.PicturesLibrary => folder(Environment.SpecialFolder.MyPictures),
		PickerLocationId.VideosLibrary => folder(Environment.SpecialFolder.MyVideos),
		_ => home,
	};

	/// <summary>
	/// DoNotVerify can give a folder that does not exist, so a missing folder falls back to home.
	/// </summary>
	string start() => Directory.Exists(place(location)) ? place(location) : home;

	// GTK's patterns are case-sensitive, so each of an open or folder picker's patterns is
	// also offered in upper case.
	IEnumerable<(string, string[])> filters()
	{
		if (owner is FileSavePicker save)
			return save.FileTypeChoices.Select(choice => (choice.Key,
				(from extension in choice.Value select $"*{extension}").ToArray()));

		IList<string> types = owner switch
		{
			FileOpenPicker open => open.FileTypeFilter,
			FolderPicker folder => folder.FileTypeFilter,
			_ => new List<string>(),
		};
		// An empty filter list, or one containing "*", means all files are shown with no filter.
		if (types.Count == 0 || types.Contains("*")) return [];

		var all = types.Select(extension => $"*{extension}").ToArray();
		// For example, [".png", ".jpg"] gives the label "*.png, *.jpg" and the patterns *.png,
		// *.jpg, *.PNG and *.JPG. Distinct drops upper-case copies that are already listed.
		return [(string.Join(", ", all),
			all.Concat(all.Select(pattern => pattern.ToUpperInvariant())).Distinct().ToArray())];
	}

	string accept(Kind kind) => owner switch
	{
		FileOpenPicker { CommitButtonText: { Length: > 0 } button } => button,
		FolderPicker { CommitButtonText: { Length: > 0 } button } => button,
		FileSavePicker { CommitButtonText: { Length: > 0 } button } => button,
		_ => kind == Kind.save ? StringAcheron.get_localized("Save") : StringAcheron.get_localized("Open"),
	};

	// Adds the save picker's default extension to a path that ends in none of its extensions.
	string withExtension(string path) => owner is FileSavePicker picker
		&& picker.FileTypeChoices.Values.SelectMany(choice => choice).Where(extension => extension.Length > 1).ToList() is not []
			and List<string> extensions
		&& !extensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
			? path + (picker.DefaultFileExtension switch
			{
				{ Length: > 1 } special => special,
				_ => extensions[0],
			}) : path;

	enum Kind { open, openMany, folder, save }

	// An immutable copy of a picker's state, taken before the GTK thread is involked, so that
	// the dialog construction does not need to consult the Uno picker.
	record Request(Kind kind, string title, string accept, string cancel, string folder, string name,
		List<(string, string[])> filters, nint parent);

	internal static void register()
	{
		try
		{
			// The X11 extension types are found by name through reflection. If any lookup fails,
			// the error is logged and Uno's own pickers stay registered.
			var linux = Assembly.Load("Uno.UI.Runtime.X11");
			var markup = typeof(FileOpenPicker).Assembly;
			var open = linux.GetType("Uno.UI.Runtime.X11.LinuxFilePickerExtension", true);
			var save = linux.GetType("Uno.UI.Runtime.X11.LinuxFileSaverExtension", true);
			foreach ((var name, var implementation) in new (string, Type)[]
				{ ("IFileOpenPickerExtension", open), ("IFolderPickerExtension", open), ("IFileSavePickerExtension", save) })
			{
				var extension = markup.GetType($"Uno.Extensions.Storage.Pickers.{name}", true);
				Uno.Foundation.Extensibility.ApiExtensibility.Register(extension, (owner) =>
				{
					// Each Uno picker gets its own proxy, which holds that picker as its owner.
					var proxy = (FilePickers) Create(extension, typeof(FilePickers));
					proxy.owner = owner;
					// Uno's extension is only built when a save actually goes through the portal.
					proxy.portalPicker = () => Activator.CreateInstance(implementation,
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [owner], null);
					return proxy;
				});
			}
		}
		catch (Exception error) { Log.print($"FilePickers: {error.Message}"); }
	}

	// These aren't part of Uno's X11 wrapper so need to be imported to make the GTK dialog
	// transient for the application's window.
	[DllImport("libgdk-3.so.0")]
	private static extern nint gdk_display_get_default();

	[DllImport("libgdk-3.so.0")]
	private static extern nint gdk_x11_window_foreign_new_for_display(nint display, nint window);

	[DllImport("libgdk-3.so.0")]
	private static extern void gdk_window_set_transient_for(nint window, nint parent);

	[DllImport("libgobject-2.0.so.0")]
	private static extern void g_object_unref(nint instance);

	/// <summary>
	/// Calls to any other interface member return null.
	/// </summary>
	protected override object? Invoke(MethodInfo? method, object?[]? args) =>
		method?.Name switch
		{
			"PickSingleFileAsync" => file(method, args, Kind.open),
			"PickSaveFileAsync" => file(method, args, Kind.save),
			"PickMultipleFilesAsync" => files(),
			"PickSingleFolderAsync" => folder(),
			_ => null,
		};

	async Task<StorageFile?> file(MethodInfo method, object?[]? args, Kind kind)
	{
		if (kind == Kind.save && await portalAvailable())
		{
			// A portal save may return a name without an extension. When adding one changes the
			// path, a StorageFile for the new path is returned instead.
			var picked = await ((Task<StorageFile?>) method.Invoke(portalPicker!(), args)!);
			return picked is not null && withExtension(picked.Path) is string named && named != picked.Path
				? await StorageFile.GetFileFromPathAsync(named) : picked;
		}

		// A null or empty choice gives null. When several paths come back, only the first is used.
		return await choose(kind) is [string path, ..] ? await StorageFile.GetFileFromPathAsync(path) : null;
	}

	async Task<IReadOnlyList<StorageFile>> files()
	{
		var files = new List<StorageFile>();
		// choose returns null when no chooser could be shown, which gives an empty list here.
		foreach (var path in await choose(Kind.openMany) ?? [])
			files.Add(await StorageFile.GetFileFromPathAsync(path));
		return files;
	}

	async Task<StorageFolder?> folder() =>
		await choose(Kind.folder) is [string path, ..] ? await StorageFolder.GetFolderFromPathAsync(path) : null;
}

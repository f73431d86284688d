using System.Diagnostics;

namespace Acheron;

public static class Workspace {
	/// <summary>Opens <paramref name="path"/> with the desktop's registered app (xdg-open). When none opens it, tells the
	/// user, offering to show the file's folder instead.</summary>
	public static async void open(string path) {
		if (await launch(path)) return;

		// Trimming the trailing separator lets a folder path yield the folder's own name instead
		// of an empty one.
		var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
		var folder = Path.GetDirectoryName(path);
		// The alert is built on the main queue, because the await may resume on another thread.
		DispatchQueue.main.async(() => {
			var alert = new Alert(string.Format("There's no app set to open “{0}”.".localized, name),
				"Install an app that opens this kind of file.".localized, Alert.Style.alert);
			if (File.Exists(path) && folder is not null)
				alert.addAction("Show in Folder".localized, Alert.ActionStyle.@default, () => open(folder));
			alert.addAction("OK".localized, Alert.ActionStyle.cancel).present();
		});
	}

	/// <summary>Runs xdg-open, reporting false when it exits with a non-zero status within ten seconds. Anything slower
	/// or clean counts as launched.</summary>
	static async Task<bool> launch(string path) {
		try {
			using var process = Process.Start(new ProcessStartInfo("xdg-open", [path]) {
				UseShellExecute = false,
				RedirectStandardError = true,
			});
			if (process is null) return false;
			// Drains stderr without waiting on it, so a full pipe cannot block xdg-open from
			// exiting.
			process.StandardError.ReadToEndAsync();
			var exited = process.WaitForExitAsync();
			// A launcher still running after ten seconds is taken as having opened the file.
			return await Task.WhenAny(exited, Task.Delay(TimeSpan.FromSeconds(10))) != exited || process.ExitCode == 0;
		} catch (System.ComponentModel.Win32Exception e) {
			Log.print("Workspace: xdg-open: " + e.Message);
			return false;
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace Acheron;

internal static class FontConfig
{
	// Linux has none of the Windows font families, so fontconfig is pointed at a configuration that maps those names onto the bundled fonts.
	[DllImport("libc", SetLastError = true)]
	static extern int setenv(string name, string value, int overwrite);

	public static void install()
	{
		// The bundled fonts are found next to the running application.
		string directory = AppContext.BaseDirectory;
		// A non-empty FONTCONFIG_FILE already set is included in place of the system file, so its
		// settings carry over into the generated configuration.
		string configuration = Environment.GetEnvironmentVariable("FONTCONFIG_FILE") is { Length: > 0 } given ? given : "/etc/fonts/fonts.conf";
		var lines = new List<string>
		{
			"<?xml version=\"1.0\"?>",
			"<!DOCTYPE fontconfig SYSTEM \"urn:fontconfig:fonts.dtd\">",
			"<fontconfig>",
			// `ignore_missing` keeps the file loadable where the system configuration is absent, and the two `dir` lines add the bundled fonts.
			$"  <include ignore_missing=\"yes\">{Escape(configuration)}</include>",
			$"  <dir>{Escape(Path.Combine(directory, "Fonts"))}</dir>",
			$"  <dir>{Escape(Path.Combine(directory, "Uno.Fonts.Fluent", "Fonts"))}</dir>",
		};

		// Each Windows name gets its own alias, so a family listed under two overlays would be
		// preferred by both; names are kept unique across the table.
		foreach (var (names, overlay) in aliases)
		{
			foreach (var name in names)
			{
				// `<prefer>` puts the bundled font ahead of whatever the system would otherwise pick for the Windows name.
				lines.Add($"  <alias binding=\"same\"><family>{Escape(name)}</family><prefer><family>{Escape(overlay)}</family></prefer></alias>");
			}
		}

		lines.Add("</fontconfig>");

		try
		{
			// AcheronApp.directory is created before writing because WriteAllText does not create
			// missing folders.
			Directory.CreateDirectory(AcheronApp.directory);

			var path = Path.Combine(AcheronApp.directory, "fonts.conf");
			var contents = string.Join('\n', lines) + "\n";

			// Only a change is written, so that processes sharing the file do not rewrite the same bytes under each other.
			if (!File.Exists(path) || File.ReadAllText(path) != contents)
			{
				File.WriteAllText(path, contents);
			}

			// Overwrite is 1, so this replaces the variable read above; it must run before
			// fontconfig is first initialised, or the file is never read.
			setenv("FONTCONFIG_FILE", path, 1);
		}
		catch (Exception e)
		{
			// Any I/O failure is logged and swallowed, so start-up continues with the system's
			// font choices.
			Log.print($"FontConfig: the Windows font names stay unmapped: {e.Message}");
		}
	}

	static readonly (string[] names, string overlay)[] aliases =
	[
		(["Segoe UI Variable Text", "Segoe UI Variable Display", "Segoe UI Variable Small", "Segoe UI Variable", "Segoe UI"], "Inter"),
		(["Consolas", "Cascadia Mono", "Cascadia Code", "Courier New"], "Cascadia Mono"),
		(["Segoe Fluent Icons", "Segoe MDL2 Assets"], "Symbols"),
	];

	/// <summary>
	/// Paths and names are escaped so an ampersand or angle bracket in a directory cannot break the
	/// XML.
	/// </summary>
	internal static string Escape(string text) => SecurityElement.Escape(text) ?? text;
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Microsoft.Windows.AppLifecycle;

/// <summary>
///     Registers the mitra:// URL scheme with the freedesktop.org desktop entry system.
///     Ref: https://specifications.freedesktop.org/desktop-entry-spec/latest/
/// </summary>
public static class ActivationRegistrationManager
{
  /// <summary>
  ///     Desktop entry that registers the application and its
  ///     <c>x-scheme-handler/mitra</c> handler. Installers normally write this to
  ///     <c>/usr/share/applications/</c>; launchers look there, and prefer a copy
  ///     in the user's data directory when there is one.
  /// </summary>
  public const string desktopFile = "com.misaren.mitra.desktop";

  private const string systemEntry = "/usr/share/applications/com.misaren.mitra.desktop";

  /// <summary>
  ///     The executable the entry launches - the system entry's own command line
  ///     when there is one, so that the entry and the URL scheme agree on one
  ///     program.
  /// </summary>
  private static string? program;

  /// <summary>
  ///     The desktop entry written to the user's data directory. Set on
  ///     registration; the file is rewritten with actions when a task list is
  ///     published.
  /// </summary>
  private static string? entry;

  private static readonly Lock gate = new();
  private static IReadOnlyList<(string Label, string Argument)> actions = [];

  private static string data =>
    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

  private static string applications => Path.Combine(data, "applications");

  /// <summary>
  ///     Registers the given URL scheme. Records which program the handler should
  ///     launch and writes the desktop entry, so a task published later can
  ///     rewrite it without altering what launches the application. The handler
  ///     is set by the installer when one is installed - this only sets it for a
  ///     development build run from a bare executable.
  /// </summary>
  public static void RegisterForProtocolActivation(string scheme, string logo, string displayName, string exePath)
  {
    try
    {
      lock (gate)
      {
        if (File.Exists(systemEntry))
        {
          // Launch exactly as the installer did: keep everything but the
          // package's actions and its own TryExec, which would hide the
          // entry whenever the user had removed the package from /opt.
          var lines = File.ReadAllLines(systemEntry).TakeWhile((line, index) => index == 0 || !line.StartsWith('[')).ToArray();
          // Only the first word after "Exec=" is taken, so a quoted path with spaces keeps its
          // opening quote and is cut at the first space; with no Exec line the running executable
          // is used.
          program = lines.FirstOrDefault(line => line.StartsWith("Exec=", StringComparison.Ordinal))?[5..].Split(' ')[0] ?? exePath;
          // Blank lines are dropped and the TryExec appended here is the marker write() later
          // matches to recognise an entry this class wrote.
          entry = string.Join('\n', lines.Where(line => line.Length > 0 && !line.StartsWith("Actions=", StringComparison.Ordinal)
                                                                         && !line.StartsWith("TryExec=", StringComparison.Ordinal))
                                         .Append("TryExec=" + program)) + '\n';
          write();
          return;
        }

        // With no package entry, the program being launched now is the only
        // one there is - the AppImage itself when running from one.
        var appImage = Environment.GetEnvironmentVariable("APPIMAGE");
        program = appImage is { Length: > 0 } ? appImage : exePath;
        Directory.CreateDirectory(applications);

        var icon = installIcon(data) ?? "com.misaren.mitra";
        entry = $"[Desktop Entry]\nType=Application\nName={displayName}\nComment=Your AI assistant\nExec=\"{program}\" %u\nIcon={icon}\nTerminal=false\nCategories=Network;Telephony;Office;\nMimeType=x-scheme-handler/{scheme};\nStartupWMClass=Mitra\nStartupNotify=true\n";
        write();
      }

      // Run outside the lock, since they can block for up to five seconds each.
      run("xdg-mime", "default", desktopFile, "x-scheme-handler/" + scheme);
      run("update-desktop-database", applications);
    }
    catch (Exception exception)
    {
      Console.WriteLine("ActivationRegistrationManager: " + scheme + ":// not registered: " + exception.Message);
    }
  }

  /// <summary>
  ///     Publishes the window's task list as actions in the desktop entry,
  ///     which docks and application menus show as a right-click menu.
  /// </summary>
  internal static void publishActions(IReadOnlyList<(string Label, string Argument)> published)
  {
    // Actions and the file are updated under one lock so a registration running at the same time
    // cannot interleave its write with this one.
    lock (gate)
    {
      actions = published;
      try
      {
        write();
      }
      catch (Exception exception)
      {
        Console.WriteLine("ActivationRegistrationManager: jump list not published: " + exception.Message);
      }
    }
  }

  /// <summary>
  ///     Writes the desktop entry into the user's data directory - unless the
  ///     installed one is in effect and there are no actions, in which case an
  ///     entry written here earlier would win over it, so such an entry is
  ///     removed instead.
  /// </summary>
  private static void write()
  {
    if (entry is null || program is null)
    {
      return;
    }

    var path = Path.Combine(applications, desktopFile);
    // With the installed entry present and no actions, a copy here would only shadow the installed
    // one.
    if (File.Exists(systemEntry) && actions.Count == 0)
    {
      // Only an entry carrying this program's TryExec is deleted, so a user's own copy written for
      // another program stays.
      if (File.Exists(path) && File.ReadAllText(path).Contains("\nTryExec=" + program + '\n'))
      {
        File.Delete(path);
      }

      return;
    }

    var written = entry;
    if (actions.Count > 0)
    {
      string[] identifiers = Enumerable.Range(0, actions.Count).Select(index => $"jump{index}").ToArray();
      // Each action identifier is listed in Actions= with a trailing semicolon, as the desktop
      // entry list format expects; three actions give "jump0;jump1;jump2;".
      written = written.TrimEnd('\n') + "\nActions=" + string.Join(';', identifiers) + ";\n";
      for (var i = 0; i < actions.Count; i++)
      {
        // Desktop entry values cannot span lines.
        var label = string.Join(' ', actions[i].Label.Split(['\n', '\r', '\t'], StringSplitOptions.RemoveEmptyEntries)).Replace("\\", "\\\\");
        written += $"\n[Desktop Action {identifiers[i]}]\nName={label}\nExec={quoted(program)} {quoted(actions[i].Argument)}\n";
      }
    }

    // Inside double quotes in an Exec value, the characters ", $, \ and ` must be
    // backslash-escaped; an argument a"b is written as "a\"b".
    string quoted(string argument) => "\"" + string.Concat(argument.Select(character => character is '"' or '$' or '\\' or '`' ? $"\\{character}" : character.ToString())) + "\"";

    Directory.CreateDirectory(applications);
    // The file is rewritten only when its text differs, so publishing the same list again touches
    // nothing on disk.
    if (!File.Exists(path) || File.ReadAllText(path) != written)
    {
      File.WriteAllText(path, written);
    }
  }

  /// <summary>
  ///     Copies the icon into the user's hicolor theme, so that the entry's
  ///     Icon name resolves.
  /// </summary>
  private static string? installIcon(string data)
  {
    var source = Path.Combine(AppContext.BaseDirectory, "assets", "linux", "mitra-256.png");
    if (!File.Exists(source))
    {
      return null;
    }

    // hicolor/256x256/apps, per the Icon Theme Specification.
    string[] folders = [data, "icons", "hicolor", "256x256", "apps"];
    var folder = Path.Combine(folders);
    Directory.CreateDirectory(folder);

    var target = Path.Combine(folder, "com.misaren.mitra.png");
    // Length alone decides whether the icon is refreshed, so a changed icon of the same byte size
    // is not copied.
    if (!File.Exists(target) || new FileInfo(target).Length != new FileInfo(source).Length)
    {
      File.Copy(source, target, overwrite: true);
    }

    return "com.misaren.mitra";
  }

  /// <summary>
  /// A missing tool raises Win32Exception and is ignored, so registration still completes on
  /// systems without xdg-utils.
  /// </summary>
  private static void run(string command, params string[] arguments)
  {
    try
    {
      var info = new ProcessStartInfo(command) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
      foreach (var argument in arguments)
      {
        info.ArgumentList.Add(argument);
      }

      using var process = Process.Start(info);
      // Waits at most five seconds; a process still running after that is left to finish.
      process?.WaitForExit(5000);
    }
    catch (System.ComponentModel.Win32Exception)
    {
    }
  }
}

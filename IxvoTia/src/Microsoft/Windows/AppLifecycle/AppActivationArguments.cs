/*
 * Turns a launch's command-line arguments into activation data. The first argument that begins
 * with either scheme prefix (case-insensitive) becomes a protocol activation, if it parses as an
 * absolute URI; otherwise all arguments are joined into one launch string. Both kinds keep the raw
 * array.
 */
using System;
using System.Linq;
using Windows.ApplicationModel.Activation;

namespace Microsoft.Windows.AppLifecycle;

/// <summary>
///     What a launch arrived as: a mitra:// URL from the desktop, or plain
///     arguments. It carries the raw arguments as well as the protocol
///     conversion, because a later launch forwards them to the instance
///     already running.
/// </summary>
public sealed class AppActivationArguments
{
  public ExtendedActivationKind Kind { get; }

  public object? Data { get; }

  /// <summary>
  /// The raw array, which RedirectActivationToAsync joins with NULs to send to the running
  /// instance.
  /// </summary>
  internal string[] arguments { get; private init; } = [];

  private AppActivationArguments(ExtendedActivationKind kind, object? data)
  {
    Kind = kind;
    Data = data;
  }

  internal static AppActivationArguments from(string[] arguments)
  {
    // Only the first matching argument is tried; if it fails to parse, the launch branch is taken
    // even when a later argument would parse.
    var url = arguments.FirstOrDefault(argument => argument.StartsWith("mitra://", StringComparison.OrdinalIgnoreCase) || argument.StartsWith("mitra-real-estate", StringComparison.OrdinalIgnoreCase));
    if (url is not null && Uri.TryCreate(url, UriKind.Absolute, out var uri))
    {
      return new AppActivationArguments(ExtendedActivationKind.Protocol, new ProtocolArguments(uri))
      {
        arguments = arguments
      };
    }

    // For example, ["open", "my file"] becomes: open "my file".
    return new AppActivationArguments(ExtendedActivationKind.Launch, new LaunchArguments(String.Join(' ', arguments.Select(quoted))))
    {
      arguments = arguments
    };
  }

  private static string quoted(string argument) => argument.Contains(' ') ? "\"" + argument + '"' : argument;

  private sealed class ProtocolArguments : IProtocolActivatedEventArgs
  {
    public Uri Uri { get; }
    public ActivationKind Kind => ActivationKind.Protocol;
    /// <summary>
    /// Always reported as NotRunning, even when the arguments arrived through the socket from
    /// another launch.
    /// </summary>
    public ApplicationExecutionState PreviousExecutionState => ApplicationExecutionState.NotRunning;
    public SplashScreen? SplashScreen => null;

    public ProtocolArguments(Uri uri) => Uri = uri;
  }

  private sealed class LaunchArguments : ILaunchActivatedEventArgs
  {
    public string Arguments { get; }
    public string TileId => "";
    public ActivationKind Kind => ActivationKind.Launch;
    public ApplicationExecutionState PreviousExecutionState => ApplicationExecutionState.NotRunning;
    public SplashScreen? SplashScreen => null;

    public LaunchArguments(string arguments) => Arguments = arguments;
  }
}

using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Windows.AppLifecycle;

/// <summary>
///     Single-instance rendezvous over a Unix domain socket.
///     The first instance listens, and later launches forward their
///     arguments - the URL behind a protocol launch - to it.
/// </summary>
public sealed class AppInstance
{
  private static AppInstance? current;
  private readonly string? path;
  private Socket? listener;
  public string Key { get; }
  public bool IsCurrent { get; }

  public event EventHandler<AppActivationArguments>? Activated;

  private AppInstance(string key, string? path, bool isCurrent)
  {
    Key = key;
    this.path = path;
    IsCurrent = isCurrent;
  }

  /// <summary>
  /// The fallback instance has no socket path, so redirecting from it sends nothing.
  /// </summary>
  public static AppInstance GetCurrent() => current ??= new AppInstance(key: "", path: null, isCurrent: true);

  public AppActivationArguments GetActivatedEventArgs() => AppActivationArguments.from(Environment.GetCommandLineArgs().Skip(1).ToArray());

  private static string? runtimeDirectory
  {
    get
    {
      var environment = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
      if (!String.IsNullOrEmpty(environment) && Directory.Exists(environment))
      {
        return environment;
      }

      // Used when XDG_RUNTIME_DIR is unset or missing; the user name in the folder keeps users
      // from sharing one socket. The folder is made owner-only; one another user made first, or
      // one others can write to, is not used (null), as a socket planted there would receive the
      // launch arguments.
      var directory = Path.Combine(Path.GetTempPath(), "mitra-" + Environment.UserName);
      Directory.CreateDirectory(directory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
      var mode = File.GetUnixFileMode(directory);
      try
      {
        // Only the owner may set a folder's mode, so setting the one it has fails on another
        // user's folder.
        File.SetUnixFileMode(directory, mode);
      }
      catch (UnauthorizedAccessException)
      {
        return null;
      }

      return mode.HasFlag(UnixFileMode.OtherWrite) ? null : directory;
    }
  }

  /// <summary>
  ///     Finds the running instance for the key, or takes over the
  ///     rendezvous. A socket file left by a dead instance refuses the
  ///     connection, so the next launch deletes and re-binds.
  /// </summary>
  public static AppInstance FindOrRegisterForKey(string key)
  {
    // Without a safe folder for the socket, the process runs as its own unregistered instance.
    if (runtimeDirectory is not { } directory)
    {
      return GetCurrent();
    }

    var path = Path.Combine(directory, "com.misaren.mitra." + key.ToLowerInvariant() + ".sock");
    // Two attempts: if the bind loses a race, the second pass connects to the winner; if both
    // fail, the process runs as its own unregistered instance.
    for (var attempt = 0; attempt < 2; attempt++)
    {
      var connection = connect(path);
      if (connection is not null)
      {
        connection.Dispose();
        // A successful connect proves a live instance, so this one only forwards; the probe
        // connection is closed without sending anything.
        return new AppInstance(key, path, false);
      }

      try
      {
        // Deleting first is required because bind fails on an existing socket file, even a stale
        // one.
        File.Delete(path);
      }
      catch (IOException)
      {
      }

      var socket = new Socket(AddressFamily.Unix, SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
      try
      {
        socket.Bind(new UnixDomainSocketEndPoint(path));
        // The backlog of 8 bounds how many launches can queue while the thread handles one.
        socket.Listen(8);
      }
      catch (SocketException)
      {
        // Another launch bound the same path between the connect and the
        // bind, and is now the instance - forward to it instead.
        socket.Dispose();
        continue;
      }

      var instance = new AppInstance(key, path, true) { listener = socket };
      current = instance;
      instance.accept();
      // Removes the socket file on a normal exit; a crash leaves it, which the next launch clears
      // as described above.
      AppDomain.CurrentDomain.ProcessExit += (_, _) =>
      {
        try
        {
          File.Delete(path);
        }
        catch (IOException)
        {
        }
      };

      return instance;
    }

    return GetCurrent();
  }

  private static Socket? connect(string path)
  {
    if (!File.Exists(path))
    {
      return null;
    }

    var socket = new Socket(AddressFamily.Unix, SocketType.Stream, System.Net.Sockets.ProtocolType.IP);
    try
    {
      socket.Connect(new UnixDomainSocketEndPoint(path));
      return socket;
    }
    catch (SocketException)
    {
      socket.Dispose();
      return null;
    }
  }

  private void accept()
  {
    var thread = new Thread(() =>
    {
      while (true)
      {
        var listener = this.listener;
        if (listener is null)
        {
          break;
        }

        Socket client;
        try
        {
          client = listener.Accept();
        }
        catch (SocketException)
        {
          break;
        }
        catch (ObjectDisposedException)
        {
          break;
        }

        using (client)
        using (var stream = new NetworkStream(client))
        using (var received = new MemoryStream())
        {
          try
          {
            // Reads until the sender shuts down its sending side, so one connection carries
            // exactly one launch's arguments.
            stream.CopyTo(received);
          }
          catch (IOException)
          {
            continue;
          }

          // A probe connection sends nothing; a real redirect always sends at least one NUL.
          if (received.Length == 0)
          {
            continue;
          }

          // Arguments are NUL-separated and NUL cannot occur in a command-line argument; empty
          // entries are dropped, including the trailing one.
          var arguments = Encoding.UTF8.GetString(received.ToArray()).Split('\0', StringSplitOptions.RemoveEmptyEntries);
          // Raised on the accept thread, so handlers must move any UI work to their own thread.
          Activated?.Invoke(this, AppActivationArguments.from(arguments));
        }
      }
    })
    {
      IsBackground = true,
      Name = "AppInstance"
    };
    thread.Start();
  }

  /// <summary>
  ///     Hands the arguments to the running instance, if there is one, on a
  ///     worker thread.
  /// </summary>
  public Redirection RedirectActivationToAsync(AppActivationArguments arguments)
  {
    return new Redirection(Task.Run(() =>
    {
      if (path is not null)
      {
        using var socket = connect(path);
        if (socket is not null)
        {
          // A trailing NUL terminates the last argument; with no arguments the payload is a single
          // NUL, which the receiver reads as an empty list.
          var payload = Encoding.UTF8.GetBytes(String.Join('\0', arguments.arguments) + '\0');
          socket.Send(payload);
          // Shutting down sending signals end of data to the receiver's CopyTo.
          socket.Shutdown(SocketShutdown.Send);
        }
      }
    }));
  }

  public sealed class Redirection
  {
    private readonly Task task;

    public Redirection(Task task)
    {
      this.task = task;
    }

    public Task AsTask() => task;
  }
}

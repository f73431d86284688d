using System;
using Windows.Security.Authentication.Web;

namespace IxvoTia;

class ProdConfig {
    public virtual string accountServiceURLString => "https://accounts.app.example";

    public virtual string aiServiceURLString => "https://api.app.example";

    public virtual string callsServiceURLString => "https://calls.app.example";

    public virtual string joinBaseURLString => "https://join.app.example";

    public virtual bool isNewData => false;
}

class DevConfig : ProdConfig {
    public override string accountServiceURLString => "https://accounts.dev.app.example";
    public override string aiServiceURLString => "https://api.dev.app.example";
    public override string callsServiceURLString => "https://calls.dev.app.example";
    public override string joinBaseURLString => "https://join.dev.app.example";
}

static class LaunchArg {
    static string[] argv => Environment.GetCommandLineArgs();

    /// e.g. `Daltalia -newDataAccountURL http://127.0.0.1:18130`
    /// --> LaunchArg.string("newDataAccountURL") is "http://127.0.0.1:18130" — accepts `-key value` or `--key value`
    public static string? @string(string key) {
        // The dashed form is the only one matched; "-key=value" is never recognised, and the first
        // occurrence wins.
        foreach (var prefix in new[] { $"-{key}", $"--{key}" }) {
            int i = Array.IndexOf(argv, prefix);
            // A key given as the last argument has no value, so it falls through and yields null
            // here.
            if (i >= 0 && i + 1 < argv.Length) return argv[i + 1];
        }
        return null;
    }

    /// `Daltalia -newData` or `Daltalia -newData YES` (`--newData`); absent → false
    public static bool @bool(string key) {
        var s = @string(key);
        // Any other value, including "NO" or "false", gives false; the flag-only check below is
        // reached when no value follows, the next argument being another flag.
        if (s != null && !s.StartsWith('-')) return s is "YES" or "yes" or "true" or "1";
        return argv.Contains($"-{key}") || argv.Contains($"--{key}");
    }
}

/// DevConfig whose service URLs can be overridden from the command line.
/// args: -newDataAccountURL http://127.0.0.1:18130 -newDataAIURL http://127.0.0.1:18140 -newDataCallsURL http://127.0.0.1:18120
class NewDataConfig : DevConfig {
    /// <summary>
    /// Read on every access, so each lookup rescans the command line; an empty value still
    /// overrides the default.
    /// </summary>
    public override string accountServiceURLString => LaunchArg.@string("newDataAccountURL") ?? base.accountServiceURLString;
    public override string aiServiceURLString => LaunchArg.@string("newDataAIURL") ?? base.aiServiceURLString;
    public override string callsServiceURLString => LaunchArg.@string("newDataCallsURL") ?? base.callsServiceURLString;
    /// <summary>
    /// The join URL is not overridable and stays the DevConfig one.
    /// </summary>
    public override bool isNewData => true;
}

public static class Config {
    public const string appleWebClientID = "YOUR_APPLE_SERVICE_ID";
    public static readonly Uri appleWebReturnURL = new("https://accounts.app.example/auth/apple/desktop/callback");
    /// <summary>
    /// Lazy fixes the chosen configuration for the process lifetime; it is built on first property
    /// access.
    /// </summary>
    static readonly Lazy<ProdConfig> configuration = new(() =>
            LaunchArg.@bool("newData") ? new NewDataConfig() : new ProdConfig()
        );

    public static string accountServiceURLString => configuration.Value.accountServiceURLString;
    public static string aiServiceURLString => configuration.Value.aiServiceURLString;
    public static string callsServiceURLString => configuration.Value.callsServiceURLString;
    public static bool useNewData => configuration.Value.isNewData;
    public static string joinBaseURLString => configuration.Value.joinBaseURLString;

    public static readonly Uri macDownloadURL = new Uri("https://www.app.example/download#mac");
}

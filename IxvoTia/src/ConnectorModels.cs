/*
 * Turns JSON dictionaries from the connector service into read-only models, and turns server
 * failure sentences into localized copy. ConnectorJSON looks up a value under one or more
 * alternative keys and casts it to the wanted type, giving null when the value is absent or has
 * the wrong type. Each fromJSON returns null instead of a partial object when a required piece is
 * missing, so callers can treat null as an invalid answer. The two link-status classes never fail:
 * a missing state falls back to "starting", and a missing connection stays null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Acheron;

namespace IxvoTia;

public sealed record McpCheckStep(McpCheckStatus status, string detail);

/// <summary>
/// The result of testing a remote server before connecting it.
/// </summary>
public sealed class McpProbe {
    public readonly bool signsIn;
    public readonly List<McpCheckStep> steps;
    public readonly string problem;
    public readonly bool needsClientId;
    public readonly string providerHost;

    McpProbe(bool signsIn, List<McpCheckStep> steps, string problem, bool needsClientId, string providerHost) {
        this.signsIn = signsIn;
        this.steps = steps;
        this.problem = problem;
        this.needsClientId = needsClientId;
        this.providerHost = providerHost;
    }

    /// <summary>
    /// The result holds exactly three steps in fixed order, or the method returns null. A step is
    /// skipped when it is missing, is not a dictionary, or has a status that doesn't parse; the
    /// count check at the end then rejects the whole probe. For example, an unknown signIn status
    /// leaves two steps, 2 != 3, so the result is null.
    /// </summary>
    public static McpProbe fromJSON(Dictionary<string, object> json) {
        var rawSteps = ConnectorJSON.dictionary(json, "steps");
        if (rawSteps == null) return null;
        // This list sets the display order, whatever order the keys have in the JSON dictionary.
        var order = new List<string> { "server", "signIn", "provider" };
        var steps = new List<McpCheckStep>();
        foreach (var name in order) {
            if (!(rawSteps.GetValueOrDefault(name) is Dictionary<string, object> step)) continue;
            var status = McpCheckStatusRaw.from(ConnectorJSON.@string(step, "status"));
            if (status == null) continue;
            steps.Add(new McpCheckStep(status.Value, ConnectorJSON.@string(step, "detail") ?? ""));
        }
        if (steps.Count != order.Count) return null;
        // signsIn is true only when auth is exactly "oauth". needsClientId is false when absent.
        // problem and providerHost may be null.
        return new McpProbe(
            ConnectorJSON.@string(json, "auth") == "oauth",
            steps,
            ConnectorJSON.@string(json, "problem"),
            ConnectorJSON.@bool(json, "needsClientId") ?? false,
            ConnectorJSON.@string(json, "providerHost")
        );
    }
}

/// <summary>
/// The user-facing copy for a connector. The panel reports failures as
/// jargon sent by the server ("Dynamic client registration failed.",
/// "The server answered HTTP 406. Select Continue anyway",
/// "api.linear.app doesn't let apps register on their own."); this turns
/// each known shape into a sentence, keeps the actionable tail, and lets
/// everything else through unchanged.
/// </summary>
public static class McpCopy {
    /// <summary>
    /// Three sentence shapes have a variable part, the name or status or host. They are matched by
    /// ordinal prefix or suffix, and that part goes into a %@ format key, so the translation key
    /// stays fixed. For example, "Sign in with Google" uses the key "Sign in with %@" with
    /// "Google". Any other text is looked up as its own key. Calling this with null throws, because
    /// StartsWith is called on it.
    /// </summary>
    public static string localized(string text) {
        if (text.StartsWith("Sign in with ", StringComparison.Ordinal))
            return StringAcheron.format(StringAcheron.get_localized("Sign in with %@"), text.Substring("Sign in with ".Length));
        if (text.StartsWith("The server answered HTTP ", StringComparison.Ordinal))
            return StringAcheron.format(StringAcheron.get_localized("The server answered HTTP %@"), text.Substring("The server answered HTTP ".Length));
        // The apostrophe here is U+2019, so text with a plain ASCII apostrophe won't match and
        // falls through to the direct lookup.
        if (text.EndsWith(" doesn\u2019t let apps register on their own.", StringComparison.Ordinal)) {
            // The host is the only variable part of this sentence.
            var host = text.Substring(0, text.Length - " doesn\u2019t let apps register on their own.".Length);
            return StringAcheron.format(StringAcheron.get_localized("%@ doesn\u2019t let apps register on their own."), host);
        }
        return StringAcheron.get_localized(text);
    }

    /// <summary>The failure sentence, with any "Select Continue anyway …"
    /// tail reworded: manual setup -> worth a try; connect -> an
    /// alternative offered under the button.</summary>
    public static string problem(string text, bool manual) {
        // Splits at the first " Select Continue anyway" only, and the leading space is dropped.
        // For "The server answered HTTP 406. Select Continue anyway to retry.", the head "The
        // server answered HTTP 406." goes through localized, and the tail is rebuilt as "Select
        // Continue anyway to retry." and looked up as a whole key.
        var parts = text.Split(" Select Continue anyway", 2, StringSplitOptions.None);
        var head = localized(parts[0]);
        // In manual setup the Continue anyway advice is dropped entirely, even when the server
        // sent it.
        if (manual) return head;
        // When the server sent no tail, a default sentence is added, so the connect flow always
        // offers Continue anyway.
        var tail = parts.Length > 1 ? ("Select Continue anyway" + parts[1]) : "Select Continue anyway to configure the connector manually.";
        return head + " " + StringAcheron.get_localized(tail);
    }
}

public sealed class ConnectorStartResult {
    public readonly ConnectorConnection connection;
    public readonly ConnectorAuthorization authorization;

    ConnectorStartResult(ConnectorConnection connection, ConnectorAuthorization authorization) {
        this.connection = connection;
        this.authorization = authorization;
    }

    /// <summary>
    /// Both parts are required. A missing or unparseable connection or authorization makes the
    /// whole result null.
    /// </summary>
    public static ConnectorStartResult fromJSON(Dictionary<string, object> json) {
        var connectionJson = ConnectorJSON.dictionary(json, "connection");
        if (connectionJson == null) return null;
        var connection = ConnectorConnection.fromJSON(connectionJson);
        if (connection == null) return null;
        var authJson = ConnectorJSON.dictionary(json, "authorization");
        if (authJson == null) return null;
        var authorization = ConnectorAuthorization.fromJSON(authJson);
        if (authorization == null) return null;
        return new ConnectorStartResult(connection, authorization);
    }
}

public sealed class ConnectorPlaidBootstrap {
    public readonly string linkToken;
    public readonly Date? expiration;
    public readonly ConnectorPlaidMode mode;

    ConnectorPlaidBootstrap(string linkToken, Date? expiration, ConnectorPlaidMode mode) {
        this.linkToken = linkToken;
        this.expiration = expiration;
        this.mode = mode;
    }

    /// <summary>
    /// The token is read under either camelCase or snake_case, and an empty token is rejected like
    /// a missing one. A missing mode is read as "connect". If from returns no value,
    /// GetValueOrDefault gives the enum's default value instead of failing.
    /// </summary>
    public static ConnectorPlaidBootstrap fromJSON(Dictionary<string, object> json) {
        var linkToken = ConnectorJSON.@string(json, "linkToken", "link_token");
        if (linkToken == null || linkToken.Length == 0) return null;
        return new ConnectorPlaidBootstrap(
            linkToken,
            ConnectorJSON.date(json, "expiration"),
            ConnectorPlaidModeExtensions.from(ConnectorJSON.@string(json, "mode") ?? "connect").GetValueOrDefault()
        );
    }
}

internal static class ConnectorJSON {
    /// <summary>
    /// Keys are tried in order and the first non-null value wins. A key present with a JSON null
    /// therefore falls through to the next alias. The result is null when no key holds a value.
    /// </summary>
    static object value(Dictionary<string, object> json, string[] keys) {
        foreach (var key in keys) {
            var v = json.GetValueOrDefault(key);
            if (v != null) return v;
        }
        return null;
    }

    /// <summary>
    /// This is a cast, not a conversion: a number stored under the key gives null, not its text.
    /// </summary>
    public static string @string(Dictionary<string, object> json, params string[] keys) => value(json, keys) as string;

    public static List<string> strings(Dictionary<string, object> json, params string[] keys) {
        // Only a List<object> is accepted, and non-string elements are dropped. For example, ["a",
        // 1, "b"] gives ["a", "b"].
        if (!(value(json, keys) is List<object> list)) return null;
        return list.OfType<string>().ToList();
    }

    /// <summary>
    /// Numbers count as booleans because decoded JSON numbers may come as long or double: 1L gives
    /// true and 0.0 gives false. A string such as "true" gives null.
    /// </summary>
    public static bool? @bool(Dictionary<string, object> json, params string[] keys) {
        var v = value(json, keys);
        if (v is bool b) return b;
        if (v is long l) return l != 0;
        if (v is double d) return d != 0;
        return null;
    }

    public static Dictionary<string, object> dictionary(Dictionary<string, object> json, params string[] keys) => value(json, keys) as Dictionary<string, object>;

    public static Date? date(Dictionary<string, object> json, params string[] keys) {
        // Only string values are passed on. The parsing itself is left to Date.fromISOFormatted.
        if (!(value(json, keys) is string s)) return null;
        return Date.fromISOFormatted(s);
    }
}

public sealed class WhatsAppLinkStatus {
    public readonly string state;
    public readonly string code;
    public readonly Date? codeExpiresAt;
    public readonly ConnectorConnection connection;

    /// <summary>
    /// The state defaults to "starting", so callers always have a state to check. The connection is
    /// parsed only when present.
    /// </summary>
    public WhatsAppLinkStatus(Dictionary<string, object> json) {
        state = ConnectorJSON.@string(json, "state") ?? "starting";
        code = ConnectorJSON.@string(json, "code");
        codeExpiresAt = ConnectorJSON.date(json, "codeExpiresAt");
        var connectionJSON = ConnectorJSON.dictionary(json, "connection");
        connection = connectionJSON != null ? ConnectorConnection.fromJSON(connectionJSON) : null;
    }

    /// <summary>Connected and ready to use.</summary>
    public bool isLinked => state == "ready" && connection?.status == ConnectorStatus.connected;
}

public sealed class TelegramLinkStatus {
    public readonly string state;
    public readonly string codeType;
    public readonly string nextType;
    public readonly string hint;
    public readonly ConnectorConnection connection;

    /// <summary>
    /// Same pattern as the WhatsApp status. codeType, nextType and hint stay null when the answer
    /// leaves them out.
    /// </summary>
    public TelegramLinkStatus(Dictionary<string, object> json) {
        state = ConnectorJSON.@string(json, "state") ?? "starting";
        codeType = ConnectorJSON.@string(json, "codeType");
        nextType = ConnectorJSON.@string(json, "nextType");
        hint = ConnectorJSON.@string(json, "hint");
        var connectionJSON = ConnectorJSON.dictionary(json, "connection");
        connection = connectionJSON != null ? ConnectorConnection.fromJSON(connectionJSON) : null;
    }

    /// <summary>Connected and ready to use.</summary>
    public bool isLinked => state == "ready" && connection?.status == ConnectorStatus.connected;
}

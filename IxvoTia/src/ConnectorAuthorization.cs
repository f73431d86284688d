/*
 * Drives one connector authorization at a time, choosing the flow from the start result: desktop
 * setup, a browser OAuth session, a Plaid Link sheet or an API-key alert. ConnectorOAuthCallback
 * parses and checks the browser's return URL before any completion request is sent. The
 * controller's completion field marks an attempt as running, and every path ends in finish, which
 * clears all state before calling the caller back. Callbacks that arrive after finish find
 * completion or session cleared and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Result of parsing a browser return URL. Only PendingCompletion carries data, so the other two
/// cases are shared singletons.
/// </summary>
public abstract record ConnectorOAuthCallback {
  public static readonly ConnectorOAuthCallback cancelled = new Cancelled();
  public static readonly ConnectorOAuthCallback failed = new Failed();
  public static ConnectorOAuthCallback pendingCompletion(string completionNonce) => new PendingCompletion(completionNonce);

  public sealed record PendingCompletion(string completionNonce) : ConnectorOAuthCallback;
  public sealed record Cancelled : ConnectorOAuthCallback;
  public sealed record Failed : ConnectorOAuthCallback;

  /// <summary>
  /// Returns null for any URL that is malformed or does not match the expected provider and
  /// connection, and the caller treats that null as an invalid callback.
  /// </summary>
  public static ConnectorOAuthCallback? fromURL(Uri url, ConnectorProvider expectedProvider, string expectedConnectionId) {
    if (url.Scheme.ToLowerInvariant() != "mitra" || url.Host.ToLowerInvariant() != "connectors") return null;
    var query = new Dictionary<string, string>();
    // Empty pairs such as "a=1&&b=2" are skipped, but a pair with no '=' or a repeated key rejects
    // the whole URL rather than guessing which value wins.
    foreach (var pair in url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
      var equals = pair.IndexOf('=');
      if (equals < 0) return null;
      var key = Uri.UnescapeDataString(pair[..equals]);
      if (query.ContainsKey(key)) return null;
      // '+' is turned into a space before unescaping, so a literal plus sent as "%2B" survives
      // while "a+b" becomes "a b"; keys get no '+' handling.
      query[key] = Uri.UnescapeDataString(pair[(equals + 1)..].Replace('+', ' '));
    }
    var provider = query.GetValueOrDefault("provider") ?? "";
    // An MCP attempt also accepts any provider value starting with "mcp_", so
    // "provider=mcp_x&status=Cancelled" parses as cancelled when mcp is expected.
    if (provider != expectedProvider.rawValue &&
        (expectedProvider != ConnectorProvider.mcp || !provider.StartsWith("mcp_", StringComparison.Ordinal))) return null;
    // Status is matched case-insensitively; an unknown or missing status yields null.
    switch (query.GetValueOrDefault("status")?.ToLowerInvariant()) {
      case "pending_completion":
        // A pending completion must name this exact connection. A missing connection_id compares
        // unequal to the expected string and is rejected.
        if (query.GetValueOrDefault("connection_id") != expectedConnectionId) return null;
        var nonce = query.GetValueOrDefault("completion_nonce");
        return nonce != null && isOneTimeSecret(nonce) ? pendingCompletion(nonce) : null;
      case "cancelled":
        // Cancelled and failed reports may omit connection_id, but one that is present must match.
        var cancelledId = query.GetValueOrDefault("connection_id");
        return cancelledId == null || cancelledId == expectedConnectionId ? cancelled : null;
      case "failed":
        var failedId = query.GetValueOrDefault("connection_id");
        return failedId == null || failedId == expectedConnectionId ? failed : null;
      default:
        return null;
    }
  }

  /// <summary>
  /// Accepts exactly 43 characters of letters or digits (char.IsLetterOrDigit, so not only ASCII),
  /// '_' or '-'. 43 is the unpadded base64url length of 32 bytes.
  /// </summary>
  public static bool isOneTimeSecret(string value) => value.Length == 43 && value.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-');
}

public partial class ConnectorAuthorizationController {
  /// <summary>
  /// Set only while a browser session is open; presentWebAuthorization's callback compares against
  /// it to ignore stale sessions.
  /// </summary>
  WebAuthenticationSession? session;
  /// <summary>
  /// Non-null exactly while an attempt is running; start and startDesktop refuse to begin another
  /// until finish clears it.
  /// </summary>
  Action<ConnectorConnection?, Exception?>? completion;
  bool ephemeral;

  public void start(ConnectorStartResult result, AEViewController from, bool ephemeral = false,
      Action<ConnectorConnection?, Exception?>? completion = null) {
    // The alreadyRunning error goes to the new caller's callback, leaving the running attempt
    // untouched.
    if (this.completion != null) {
      completion?.Invoke(null, ConnectorAuthorizationController.AuthorizationError.alreadyRunning);
      return;
    }
    // A no-op is stored when the caller passes none, so the field still marks the attempt as
    // running.
    this.completion = completion ?? ((_, _) => { });
    this.ephemeral = ephemeral;
    switch (result.authorization.flow) {
      case ConnectorAuthFlow.desktop:
        // Only ConnectorProvider.whatsapp has a desktop setup; other desktop providers fail at
        // once.
        if (result.connection.provider == ConnectorProvider.whatsapp) {
          presentDesktopSetup(result.connection.provider, result.connection, from);
        } else {
          finish(null, ConnectorAuthorizationController.AuthorizationError.authorizationFailed);
        }
        break;
      case ConnectorAuthFlow.oauthRedirect:
        startWebAuthorization(result.authorization, result.connection.provider);
        break;
      case ConnectorAuthFlow.plaidLink:
        startPlaidLink(result.authorization, from);
        break;
      case ConnectorAuthFlow.apiKey:
        requestAPIKey(result.authorization, from);
        break;
      case ConnectorAuthFlow.mcp:
        finish(null, ConnectorAuthorizationController.AuthorizationError.authorizationFailed);
        break;
    }
  }

  // Like start(), but takes the provider and connection explicitly instead of
  // deriving them from a start result.
  public void startDesktop(ConnectorProvider provider, ConnectorConnection connection, AEViewController from,
      Action<ConnectorConnection?, Exception?>? completion) {
    if (this.completion != null) {
      completion(null, ConnectorAuthorizationController.AuthorizationError.alreadyRunning);
      return;
    }
    this.completion = completion;
    presentDesktopSetup(provider, connection, from);
  }

  // Runs the desktop-messaging setup for one WhatsApp connection, pushed onto the
  // caller's navigation stack when there is one.
  void presentDesktopSetup(ConnectorProvider provider, ConnectorConnection? connection, AEViewController from) {
    if (provider != ConnectorProvider.whatsapp || !DesktopMessaging.shared.isBridge) {
      finish(null, ConnectorAuthorizationController.AuthorizationError.authorizationFailed);
      return;
    }
    // Resolve the session id for the one connection we are about to authorize.
    var sessionId = DesktopMessaging.shared.sessionId(connection?.id);
    // The captured variables below are shared by all the closures in this method and persist
    // across repeated Connect taps on the same setup screen.
    var setup = new DesktopMessagingSetupController(provider, sessionId);
    // Tracks the connection this attempt is using across retries, so a retry
    // reconnects instead of creating a duplicate row.
    String? pendingId = connection?.id;
    String? mintedId = null;

    // Example: a fresh connect creates row A, so pendingId and mintedId become A; cancelling later
    // disconnects A. Starting from existing row B leaves mintedId null, so cancelling keeps B.
    setup.onCancel = () => {
      // Only a connection this attempt minted is disconnected. An existing row is
      // never destroyed by cancelling. Fire-and-forget: cancel stays synchronous.
      if (mintedId != null) {
        ConnectorAPI.disconnect(mintedId!, (_) => { }, _ => { });
      }
      finish(null, ConnectorAuthorizationController.AuthorizationError.cancelled);
    };
    setup.onConnect = () => {
      // Busy state is cleared on every failure path so the user can tap Connect again, which then
      // reconnects pendingId instead of creating a row.
      setup.setBusy(true);

      void finishSetup(ConnectorConnection connected) {
        // Detaches the cancel handler before closing, so the closing screen keeps no path back to
        // the disconnect-and-cancel logic after success.
        setup.onCancel = null;
        close(setup);
        finish(connected, null);
      }

      void authorize(ConnectorStartResult result) {
        // A cancel that already ran finish makes a late server response do nothing.
        if (this.completion == null) return;
        // Only a connection created by this attempt is remembered as minted.
        if (pendingId == null) mintedId = result.connection.id;
        pendingId = result.connection.id;
        DispatchQueue.main.@async(async () => {
          try {
            var connected = await DesktopMessaging.shared.authorize(result, sessionId);
            finishSetup(connected);
          } catch (Exception error) {
            setup.setBusy(false);
            setup.showFailure(error);
          }
        });
      }

      void requestFailed(string reason) {
        Log.print($"DesktopMessaging: connector setup request failed: {reason}");
        DispatchQueue.main.@async(() => {
          setup.setBusy(false);
          // Request failures show a generic failure with no error; the reason only reaches the
          // log.
          setup.showFailure(null);
        });
      }

      if (pendingId != null) {
        var idToReconnect = pendingId!;
        ConnectorAPI.reconnect(idToReconnect, authorize, requestFailed);
        return;
      }

      async void startFresh() {
        // An existing desktop row for this provider is adopted instead of
        // creating a second one.
        ConnectorConnection? existing = null;
        // Lookup errors are swallowed, so a failed lookup falls through to creating a new
        // connection.
        try {
          existing = await DesktopMessaging.shared.existingDesktopRow(provider);
        } catch { }
        if (this.completion == null) return; // cancelled during the lookup
        if (existing != null && existing.status == ConnectorStatus.connected) {
          // Already linked: just browse.
          finishSetup(existing);
        } else if (existing != null) {
          // Take over the existing row instead of creating a second one.
          pendingId = existing.id;
          ConnectorAPI.reconnect(existing.id, authorize, requestFailed);
        } else {
          ConnectorAPI.connect(provider, authorize, requestFailed);
        }
      }
      startFresh();
    };
    openSetup(setup, from);
  }

  static void openSetup(DesktopMessagingSetupController setup, AEViewController from) {
    // Pushes onto the caller's stack when it has one; otherwise wraps the setup in a new
    // navigation controller presented as a page sheet.
    if (from.navigationController is { } navigationController) {
      navigationController.pushViewController(setup, animated: true);
    } else {
      var navigation = new AENavigationController(setup) { modalPresentationStyle = ModalPresentationStyle.pageSheet };
      from.present(navigation, animated: true);
    }
  }

  static void close(DesktopMessagingSetupController setup) {
    if (setup.navigationController is not { } navigationController) return;
    // If setup is the root, the navigation controller was created by openSetup and is dismissed;
    // otherwise setup was pushed and is popped. Without a navigation controller nothing happens.
    if (navigationController.viewControllers.FirstOrDefault() == setup) navigationController.dismiss(animated: false);
    else navigationController.popViewController(animated: false);
  }

  /// <summary>
  /// True only from presentWebAuthorization until finish runs.
  /// </summary>
  public bool isWaitingOnBrowser => session != null;

  public void cancelBrowser() {
    // The session is released before it is cancelled, so its callback is ignored
    // and finish runs exactly once with the cancelled error.
    var current = session;
    if (current == null) return;
    finish(null, ConnectorAuthorizationController.AuthorizationError.cancelled);
    current.cancel();
  }

  void startWebAuthorization(ConnectorAuthorization authorization, ConnectorProvider provider) {
    // The completion verifier must have the same one-time-secret shape as the callback nonce;
    // otherwise no request is made.
    if (authorization.startURL == null || authorization.completionVerifier is not { } verifier || !ConnectorOAuthCallback.isOneTimeSecret(verifier)) {
      finish(null, ConnectorAuthorizationController.AuthorizationError.invalidStartURL);
      return;
    }
    ConnectorAPI.authorizationBootstrap(authorization, json => {
      var value = json.GetValueOrDefault("authorizationUrl") as string;
      // The server-supplied URL must be absolute https with a non-empty host before a browser
      // session is opened on it.
      if (value == null || !Uri.TryCreate(value, UriKind.Absolute, out var url) || url.Scheme != "https" || url.Host.Length == 0) {
        finish(null, ConnectorAuthorizationController.AuthorizationError.invalidStartURL);
        return;
      }
      presentWebAuthorization(authorization, provider, url);
    }, _ => finish(null, ConnectorAuthorizationController.AuthorizationError.authorizationFailed));
  }

  void presentWebAuthorization(ConnectorAuthorization authorization, ConnectorProvider provider, Uri url) {
    // Declared before assignment so the callback can capture the variable and compare it with
    // session.
    WebAuthenticationSession? webSession = null;
    webSession = new WebAuthenticationSession(url, callbackURLScheme: "mitra",
      (callbackURL, error) => DispatchQueue.main.@async(() => {
        // After finish or cancelBrowser clears session, a late callback from this browser session
        // is ignored.
        if (session != webSession) return;
        if (error is WebAuthenticationSessionError wae && wae.code == WebAuthenticationSessionError.Code.canceledLogin) {
          finish(null, ConnectorAuthorizationController.AuthorizationError.cancelled);
        } else if (error != null) {
          finish(null, error);
        } else {
          handleCallback(callbackURL, provider, authorization);
        }
      }), "connectors");
    webSession.prefersEphemeralWebBrowserSession = ephemeral;
    // Stored before start so a callback that arrives right after start passes the identity check.
    session = webSession;
    if (!webSession.start()) finish(null, ConnectorAuthorizationController.AuthorizationError.invalidStartURL);
  }

  void handleCallback(Uri? callbackURL, ConnectorProvider provider, ConnectorAuthorization authorization) {
    // A missing URL and one that fromURL rejects both end as invalidCallback.
    if (callbackURL == null || ConnectorOAuthCallback.fromURL(callbackURL, provider, authorization.connectionId) is not { } signal) {
      finish(null, ConnectorAuthorizationController.AuthorizationError.invalidCallback);
      return;
    }
    switch (signal) {
      case ConnectorOAuthCallback.PendingCompletion pending:
        if (pending.completionNonce is { } completionNonce) completeOAuth(authorization, completionNonce);
        break;
      case ConnectorOAuthCallback.Cancelled:
        finish(null, ConnectorAuthorizationController.AuthorizationError.cancelled);
        break;
      case ConnectorOAuthCallback.Failed:
        finish(null, ConnectorAuthorizationController.AuthorizationError.authorizationFailed);
        break;
    }
  }

  void startPlaidLink(ConnectorAuthorization authorization, AEViewController from) {
    ConnectorAPI.authorizationBootstrap(authorization, json => {
      if (ConnectorPlaidBootstrap.fromJSON(json) is not { } bootstrap) {
        finish(null, ConnectorAuthorizationController.AuthorizationError.invalidBootstrap);
        return;
      }
      if (ConnectorPlaidLink.presenter is not { } presenter) {
        finish(null, ConnectorAuthorizationController.AuthorizationError.plaidLinkUnavailable);
        return;
      }
      presenter.present(new ConnectorPlaidLinkRequest(authorization.connectionId, bootstrap.linkToken, bootstrap.mode), from, (publicToken, error) =>
        DispatchQueue.main.@async(() => {
          if (error != null) {
            // The link sheet's own cancel code is mapped to AuthorizationError.cancelled so
            // isCancelled recognises it like other cancels.
            finish(null, error is ConnectorPlaidLinkError linkError && linkError.code == ConnectorPlaidLinkError.Code.cancelled ? ConnectorAuthorizationController.AuthorizationError.cancelled : error);
            return;
          }
          // Update mode completes without a public token; other modes need a non-empty token to
          // exchange.
          if (bootstrap.mode == ConnectorPlaidMode.update) {
            completePlaidUpdate(authorization);
          } else if (!string.IsNullOrEmpty(publicToken)) {
            exchangePlaidToken(publicToken!, authorization);
          } else {
            finish(null, ConnectorAuthorizationController.AuthorizationError.invalidBootstrap);
          }
        })
      );
    }, reason => finish(null, ConnectorAuthorizationController.error(reason)));
  }

  void completePlaidUpdate(ConnectorAuthorization authorization) =>
    ConnectorAPI.completePlaidUpdate(authorization, connection => finish(connection, null), reason => finish(null, error(reason)));

  void exchangePlaidToken(string publicToken, ConnectorAuthorization authorization) =>
    ConnectorAPI.completePlaid(authorization, publicToken, connection => finish(connection, null), reason => finish(null, error(reason)));

  void completeOAuth(ConnectorAuthorization authorization, string completionNonce) =>
    ConnectorAPI.completeOAuth(authorization, completionNonce, connection => finish(connection, null), reason => finish(null, error(reason)));

  /// <summary>
  /// The typed key is sent only through submitAPIKey and is not kept in any field of this
  /// controller.
  /// </summary>
  void requestAPIKey(ConnectorAuthorization authorization, AEViewController from) {
    var alert = new Alert("Connect Granola".localized, "Enter your Granola API key, then choose Personal or Workspace to match the key. It is sent securely to Daltalia and is never stored on this device.".localized);
    alert.addTextField(field => {
      field.placeholder = "API key".localized;
      field.isSecureTextEntry = true;
      field.autocorrection = false;
    });
    alert.addAction("Cancel".localized, style: Alert.ActionStyle.cancel, () => finish(null, ConnectorAuthorizationController.AuthorizationError.cancelled));
    // Both scope buttons share this path; the button tapped decides the scope sent with the key.
    void submit(ConnectorGranolaKeyScope scope) {
      var value = alert.textFields.FirstOrDefault()?.text.Trim() ?? "";
      // A key that is empty after trimming whitespace ends the attempt with invalidBootstrap and
      // makes no request.
      if (value.Length == 0) {
        finish(null, ConnectorAuthorizationController.AuthorizationError.invalidBootstrap);
        return;
      }
      ConnectorAPI.submitAPIKey(authorization, value, scope, connection => finish(connection, null), reason => finish(null, error(reason)));
    }
    alert.addAction("Personal key".localized, style: Alert.ActionStyle.@default, () => submit(ConnectorGranolaKeyScope.personal));
    alert.addAction("Workspace key".localized, style: Alert.ActionStyle.@default, () => submit(ConnectorGranolaKeyScope.workspace));
    alert.present(from);
  }

  void finish(ConnectorConnection? connection, Exception? error) {
    // All state is cleared before the callback runs, so the callback may start a new
    // authorization, and any later callback from the finished attempt finds nothing to finish.
    var callback = completion; completion = null; session = null; ephemeral = false;
    callback?.Invoke(connection, error);
  }

  /// <summary>
  /// Wraps a server failure reason as a plain exception whose message is that reason.
  /// </summary>
  static Exception error(string reason) => new Exception(reason);

  public sealed partial class AuthorizationError : Exception {
    public readonly Code code;

    // The message is the code in snake_case, the form ConnectorErrorCopy turns into a sentence.
    public AuthorizationError(Code code) : base(string.Concat(code.ToString().Select(c => char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : c.ToString()))) => this.code = code;

    public enum Code {
      alreadyRunning,
      cancelled,
      invalidStartURL,
      invalidBootstrap,
      invalidCallback,
      authorizationFailed,
      plaidLinkUnavailable
    }

    /// <summary>
    /// Each property builds a new instance on every read, so errors are never shared objects.
    /// </summary>
    public static AuthorizationError alreadyRunning => new AuthorizationError(Code.alreadyRunning);
    public static AuthorizationError cancelled => new AuthorizationError(Code.cancelled);
    public static AuthorizationError invalidStartURL => new AuthorizationError(Code.invalidStartURL);
    public static AuthorizationError invalidBootstrap => new AuthorizationError(Code.invalidBootstrap);
    public static AuthorizationError invalidCallback => new AuthorizationError(Code.invalidCallback);
    public static AuthorizationError authorizationFailed => new AuthorizationError(Code.authorizationFailed);
    public static AuthorizationError plaidLinkUnavailable => new AuthorizationError(Code.plaidLinkUnavailable);

    /// <summary>
    /// Lets callers tell a user cancel from a real failure; any exception other than
    /// AuthorizationError returns false.
    /// </summary>
    public static bool isCancelled(Exception error) => error is AuthorizationError authorizationError && authorizationError.code == Code.cancelled;
  }
}

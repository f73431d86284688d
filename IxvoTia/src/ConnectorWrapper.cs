/*
 * HTTP clients for connector setup, built on FirebaseWrapper's requestJSON with retry turned on
 * for every call. The Telegram and WhatsApp link clients target the AI service URL and wrap each
 * answer in a status object without any validity check. ConnectorWrapper targets the account
 * service URL and parses answers into the ConnectorModels types; a parse that gives null becomes a
 * localized invalid-response failure. A typical flow is: catalog, then connect, reconnect or
 * requestWriteAccess, whose ConnectorAuthorization drives the next call (submitAPIKey,
 * authorizationBootstrap then completePlaid, or completeOAuth). Several calls accept an optional
 * expectedGeneration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using ConnectorMethod = Acheron.Wrapper.Method;

namespace IxvoTia;

/// <summary>
/// Links a Telegram account by phone number: start with the number, send the
/// received code, ask for a new code, and send the two-step password.
/// </summary>
public sealed class TelegramLinkWrapper : FirebaseWrapper {
    /// <summary>
    /// Uses the AI service URL, unlike ConnectorWrapper, which uses the account service.
    /// </summary>
    public TelegramLinkWrapper() : base(Config.aiServiceURLString) { }

    /// <summary>
    /// Starting the link gets a 270-second timeout; the later steps use 90.
    /// </summary>
    public void link(string phone, Action<TelegramLinkStatus> success, Action<string> failure)
        => send("connectors/telegram/link", new Dictionary<string, object> { ["phone"] = phone }, 270, success, failure);

    public void code(string code, Action<TelegramLinkStatus> success, Action<string> failure)
        => send("connectors/telegram/code", new Dictionary<string, object> { ["code"] = code }, 90, success, failure);

    /// <summary>
    /// Sends an empty body, so nothing in this request names the phone number.
    /// </summary>
    public void resend(Action<TelegramLinkStatus> success, Action<string> failure)
        => send("connectors/telegram/resend", new Dictionary<string, object>(), 90, success, failure);

    public void password(string password, Action<TelegramLinkStatus> success, Action<string> failure)
        => send("connectors/telegram/password", new Dictionary<string, object> { ["password"] = password }, 90, success, failure);

    /// <summary>
    /// Every answer becomes a TelegramLinkStatus, whose constructor accepts any dictionary, so this
    /// path has no invalid-response failure. Transport errors reach failure unchanged.
    /// </summary>
    void send(string path, Dictionary<string, object> @params, double timeout, Action<TelegramLinkStatus> success, Action<string> failure) {
        requestJSON(path, ConnectorMethod.post, @params: @params, retry: true, timeout: timeout, success: json => success(new TelegramLinkStatus(json)), failure: failure);
    }
}

/// <summary>
/// Phone pairing for WhatsApp. <c>link</c> starts the pairing and returns its
/// first state; <c>status</c> reports the current state.
/// </summary>
public sealed class WhatsAppLinkWrapper : FirebaseWrapper {
    public WhatsAppLinkWrapper() : base(Config.aiServiceURLString) { }

    /// <summary>
    /// Like the Telegram link, starting the pairing allows 270 seconds.
    /// </summary>
    public void link(string phone, Action<WhatsAppLinkStatus> success, Action<string> failure) {
        requestJSON("connectors/whatsapp/link", ConnectorMethod.post, @params: new Dictionary<string, object> { ["phone"] = phone }, retry: true, timeout: 270,
                    success: json => success(new WhatsAppLinkStatus(json)), failure: failure);
    }

    /// <summary>
    /// Polls with an empty body and a 60-second timeout. Each answer builds a fresh
    /// WhatsAppLinkStatus.
    /// </summary>
    public void status(Action<WhatsAppLinkStatus> success, Action<string> failure) {
        requestJSON("connectors/whatsapp/status", ConnectorMethod.post, @params: new Dictionary<string, object>(), retry: true, timeout: 60,
                    success: json => success(new WhatsAppLinkStatus(json)), failure: failure);
    }
}

public sealed class ConnectorWrapper : FirebaseWrapper {
    /// <summary>
    /// Talks to the account service URL instead of the AI service.
    /// </summary>
    public ConnectorWrapper() : base(Config.accountServiceURLString) { }

    /// <summary>
    /// Reads the connection from a <c>{connection}</c> envelope, or from the
    /// answer itself when it holds bare connection fields.
    /// </summary>
    static ConnectorConnection connectionOf(Dictionary<string, object> json)
        => ConnectorConnection.fromJSON((Dictionary<string, object>?)json.map("connection") ?? json);

    /// <summary>
    /// A missing "connectors" list becomes an empty one. SelectMany lets each raw entry expand into
    /// however many items ConnectorCatalogItem.accounts returns. A missing deviceApps gives an
    /// empty list, so success receives two non-null lists on this path.
    /// </summary>
    public void catalog(Action<List<ConnectorCatalogItem>, List<string>> success, Action<string> failure) {
        requestJSON("connectors", ConnectorMethod.get, retry: true, success: json => {
            var services = ((List<Dictionary<string, object>>?)json.maps("connectors") ?? new List<Dictionary<string, object>>())
                .SelectMany(ConnectorCatalogItem.accounts).ToList();
            success(services, json.strings("deviceApps") ?? new List<string>());
        }, failure: failure);
    }

    /// <summary>
    /// Checks a server URL without storing anything or starting any sign-in
    /// flow: do discovery and optional registration succeed, and does sign-in
    /// start? The result is a list of named steps with what each found,
    /// which Manual setup shows for copying.
    /// </summary>
    public void probeMcp(string url, Action<McpProbe> success, Action<string> failure) {
        // McpProbe.fromJSON gives null unless all three steps parse. That null is reported as an
        // invalid response, not passed to success.
        requestJSON("connectors/mcp/probe", ConnectorMethod.post, @params: new Dictionary<string, object> { ["url"] = url }, retry: true, timeout: 60,
                    success: json => {
                        var probe = McpProbe.fromJSON(json);
                        if (probe == null) failure(StringAcheron.get_localized("The connector response was invalid."));
                        else success(probe);
                    }, failure: failure);
    }

    /// <summary>
    /// Adds a custom server and, unless it turns out to answer without sign-in
    /// or to be unreachable, starts its sign-in flow; the caller continues it
    /// the same way as a catalog connection.
    /// </summary>
    public void connectMcp(string name, string url, string apiKey, string clientId, string clientSecret, Action<ConnectorCatalogItem, ConnectorStartResult> success, Action<string> failure) {
        // Optional credentials are added only when non-empty, so null and "" both leave the key
        // out of the request.
        var @params = new Dictionary<string, object> { ["name"] = name, ["url"] = url };
        if (!string.IsNullOrEmpty(apiKey)) @params["api_key"] = apiKey;
        if (!string.IsNullOrEmpty(clientId)) @params["client_id"] = clientId;
        if (!string.IsNullOrEmpty(clientSecret)) @params["client_secret"] = clientSecret;
        // Parsing the connector item is required. Without it the call fails and the start result
        // is not checked.
        requestJSON("connectors/mcp/connect", ConnectorMethod.post, @params: @params, retry: true, timeout: 60, success: json => {
            var serviceJson = (Dictionary<string, object>?)json.map("connector");
            var service = serviceJson != null ? ConnectorCatalogItem.fromJSON(serviceJson) : null;
            if (service == null) { failure(StringAcheron.get_localized("The connector response was invalid.")); return; }
            ConnectorStartResult start = null;
            // start is parsed only when an authorization key is present. Otherwise success
            // receives a null start, meaning no sign-in flow follows. start is also null when
            // authorization is present but ConnectorStartResult.fromJSON rejects the answer, and
            // success does not tell these two cases apart.
            if (json.GetValueOrDefault("authorization") != null) {
                start = ConnectorStartResult.fromJSON(json);
            }
            success(service, start);
        }, failure: failure);
    }

    /// <summary>
    /// Shared by connect, reconnect and requestWriteAccess. The answer must hold both a connection
    /// and an authorization.
    /// </summary>
    void start(string path, Dictionary<string, object> @params, Action<ConnectorStartResult> success, Action<string> failure) {
        requestJSON(path, ConnectorMethod.post, @params: @params, retry: true, success: json => {
            var result = ConnectorStartResult.fromJSON(json);
            if (result == null) { failure(StringAcheron.get_localized("The connector response was invalid.")); return; }
            success(result);
        }, failure: failure);
    }

    /// <summary>
    /// Shared by calls that answer with one connection. connectionOf accepts either a {connection}
    /// envelope or bare fields, and a null parse becomes the invalid-response failure.
    /// </summary>
    void connection(string path, Dictionary<string, object> @params, Action<ConnectorConnection> success, Action<string> failure) {
        requestJSON(path, ConnectorMethod.post, @params: @params, retry: true, success: json => {
            var connection = connectionOf(json);
            if (connection == null) { failure(StringAcheron.get_localized("The connector response was invalid.")); return; }
            success(connection);
        }, failure: failure);
    }

    /// <summary>
    /// Changes and returns the same dictionary. A null generation leaves expected_generation out,
    /// so no expected value is sent.
    /// </summary>
    static Dictionary<string, object> withGeneration(Dictionary<string, object> @params, string expectedGeneration) {
        if (expectedGeneration != null) @params["expected_generation"] = expectedGeneration;
        return @params;
    }

    /// <summary>
    /// Only the provider's raw value is sent. The answer is handled by start like a reconnect.
    /// </summary>
    public void connect(ConnectorProvider provider, Action<ConnectorStartResult> success, Action<string> failure)
        => start("connectors/connect", new Dictionary<string, object> { ["provider"] = provider.rawValue }, success, failure);

    public void reconnect(string id, Action<ConnectorStartResult> success, Action<string> failure, string expectedGeneration = null)
        => start("connectors/reconnect", withGeneration(new Dictionary<string, object> { ["connector_id"] = id }, expectedGeneration), success, failure);

    public void requestWriteAccess(string id, Action<ConnectorStartResult> success, Action<string> failure, string expectedGeneration = null)
        => start("connectors/write-access", withGeneration(new Dictionary<string, object> { ["connector_id"] = id }, expectedGeneration), success, failure);

    public void status(string id, Action<ConnectorConnection> success, Action<string> failure)
        => connection("connectors/status", new Dictionary<string, object> { ["connector_id"] = id }, success, failure);

    public void updatePermissions(string id, ConnectorPermission reads, ConnectorPermission writes, Action<ConnectorConnection> success, Action<string> failure, string expectedGeneration = null)
        => connection("connectors/permissions", withGeneration(new Dictionary<string, object> {
            ["connector_id"] = id,
            ["tool_reads"] = reads.rawValue,
            ["tool_writes"] = writes.rawValue,
        }, expectedGeneration), success, failure);

    public void suspend(string id, Action<ConnectorConnection> success, Action<string> failure)
        => connection("connectors/suspend", new Dictionary<string, object> { ["connector_id"] = id }, success, failure);

    public void resume(string id, Action<ConnectorConnection> success, Action<string> failure)
        => connection("connectors/resume", new Dictionary<string, object> { ["connector_id"] = id }, success, failure);

    /// <summary>Suspends first when active; deletes connector-owned credentials and health state.</summary>
    public void disconnect(string id, Action<ConnectorConnection> success, Action<string> failure, string expectedGeneration = null) {
        // Unlike the connection helper, a missing "connection" envelope is success with null, not
        // a failure, and bare connection fields are not read.
        requestJSON("connectors/disconnect", ConnectorMethod.post, @params: withGeneration(new Dictionary<string, object> { ["connector_id"] = id }, expectedGeneration), retry: true, success: json => {
            var connectionJSON = (Dictionary<string, object>?)json.map("connection");
            success(connectionJSON != null ? ConnectorConnection.fromJSON(connectionJSON) : null);
        }, failure: failure);
    }

    /// <summary>Keys for Granola and Linear have no redirect.</summary>
    public void submitAPIKey(ConnectorAuthorization authorization, string apiKey, ConnectorGranolaKeyScope scope, Action<ConnectorConnection> success, Action<string> failure)
        => connection(authorization.startPath, new Dictionary<string, object> {
            ["connector_id"] = authorization.connectionId,
            ["api_key"] = apiKey,
            ["api_key_scope"] = scope.rawValue,
        }, success, failure);

    /// <summary>
    /// Posts the connection id to the authorization's start path and hands
    /// back the raw answer.
    /// </summary>
    public void authorizationBootstrap(ConnectorAuthorization authorization, Action<Dictionary<string, object>> success, Action<string> failure)
        => requestJSON(authorization.startPath, ConnectorMethod.post, @params: new Dictionary<string, object> { ["connector_id"] = authorization.connectionId }, retry: true, success: success, failure: failure);

    /// <summary>Exchanges the public token server-side before replacing the item.</summary>
    public void completePlaid(ConnectorAuthorization authorization, string publicToken, Action<ConnectorConnection> success, Action<string> failure)
        => connection("connectors/plaid/exchange", new Dictionary<string, object> {
            ["connector_id"] = authorization.connectionId,
            ["public_token"] = publicToken,
        }, success, failure);

    /// <summary>Marks a repaired Plaid Item current after the consent update.</summary>
    public void completePlaidUpdate(ConnectorAuthorization authorization, Action<ConnectorConnection> success, Action<string> failure)
        => connection("connectors/plaid/update-complete", new Dictionary<string, object> { ["connector_id"] = authorization.connectionId }, success, failure);

    /// <summary>Completes OAuth with the returned callback nonce and this authorization's verifier.</summary>
    public void completeOAuth(ConnectorAuthorization authorization, string completionNonce, Action<ConnectorConnection> success, Action<string> failure) {
        // Checked locally before any request, so an empty verifier fails at once without a network
        // call. This message uses "connection response", a different localization key from the
        // "connector response" failures above.
        if (string.IsNullOrEmpty(authorization.completionVerifier)) { failure(StringAcheron.get_localized("The connection response was invalid.")); return; }
        // Sends the nonce from the OAuth callback together with the verifier saved in this
        // authorization.
        connection("connectors/oauth-complete", new Dictionary<string, object> {
            ["connector_id"] = authorization.connectionId,
            ["completion_nonce"] = completionNonce,
            ["completion_verifier"] = authorization.completionVerifier,
        }, success, failure);
    }
}

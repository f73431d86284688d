/*
 * Runs Sign in with Apple as a web authorization inside a WebView2 sheet and turns the returned
 * redirect into Credentials. start builds a flow holding a random raw nonce and state, then
 * presents Sheet, which loads authorizeURL (carrying the SHA-256 hex of the nonce) and hands any
 * "mitra:" navigation to receive. receive checks the callback address, state, error and token
 * nonce, then builds Credentials with a name from the "user" field and an email from the token or
 * the credential vault. finish reports once, on the main queue, and closing the sheet reports
 * cancellation when nothing was reported before. remember stores an email in the vault under the
 * token's subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Acheron;
using Microsoft.UI.Xaml.Controls;
using Windows.Security.Credentials;

namespace IxvoTia;

/// <summary>
/// Sign in with Apple through the web authorization flow shown in an embedded browser sheet.
/// The email returned for an account is remembered in the credential vault by its subject.
/// </summary>
public sealed class AppleSignIn
{
    private readonly Action<Credentials, Exception> completion;
    /// <summary>
    /// Set by the first finish call so completion runs once; teardown always reports cancellation,
    /// even after a successful receive, and this flag drops that later report.
    /// </summary>
    private bool finished;
    /// <summary>
    /// Kept raw and returned in Credentials; only its hash goes into the URL, and receive compares
    /// the token's nonce claim against that same hash.
    /// </summary>
    private readonly string rawNonce = RandomNonce(32);
    private readonly string webState = RandomNonce(64);

    private AppleSignIn(Action<Credentials, Exception> completion) => this.completion = completion;

    public static void start(AEViewController presenter, Action<Credentials, Exception> completion) {
        var flow = new AppleSignIn(completion);
        presenter.present(new Sheet(flow));
    }

    // MARK: Web flow

    private const string emailResource = "com.misaren.mitra.apple-email";
    /// <summary>
    /// HResult that the catch filters below treat as "no vault entry", so only that failure is
    /// swallowed and any other vault error still throws.
    /// </summary>
    private const int elementNotFound = unchecked((int)0x80070490);

    private Uri authorizeURL {
        get {
            var parameters = new Dictionary<string, string>
            {
                ["client_id"] = "YOUR_APPLE_SERVICES_ID",
                ["redirect_uri"] = Config.appleWebReturnURL.AbsoluteUri,
                ["response_type"] = "code id_token",
                ["response_mode"] = "form_post",
                ["scope"] = "name email",
                ["state"] = webState,
                ["nonce"] = Sha256(rawNonce),
            };
            // Values are percent-escaped one by one; the keys are literals that need no escaping.
            var query = string.Join("&", parameters.Select(pair =>
                $"{pair.Key}={Uri.EscapeDataString(pair.Value)}"));
            return new Uri($"https://appleid.apple.com/auth/authorize?{query}");
        }
    }

    private sealed class Sheet : AEViewController
    {
        private readonly WebView2 web = new WebView2();
        private readonly AppleSignIn flow;

        public Sheet(AppleSignIn flow) {
            this.flow = flow;
            preferredContentSize = new Windows.Foundation.Size(Units.s(480), Units.s(640));
        }

        public override void viewDidLoad() {
            base.viewDidLoad();
            view.addSubview(web);
            load();
        }

        private async void load() {
            // Without a working WebView2 the flow reports browserUnavailable and closes before any
            // navigation starts.
            try { await web.EnsureCoreWebView2Async(); }
            catch (Exception) { flow.finish(null, new SignInError(SignInError.Kind.browserUnavailable));
                dismiss(); return; }
            await web.interceptNavigation(catches);
            web.CoreWebView2.Navigate(flow.authorizeURL.AbsoluteUri);
        }

        /// <summary>
        /// Returns true to claim any URI with the custom scheme, matched case-insensitively; the
        /// result is handled later on the main queue, so the callback returns at once. Other
        /// addresses give false.
        /// </summary>
        private bool catches(string uri) {
            if (!uri.StartsWith("mitra:", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }
            DispatchQueue.main.async(() => {
                flow.receive(uri);
                dismiss();
            });
            return true;
        }

        public override void viewDidLayoutSubviews() {
            base.viewDidLayoutSubviews();
            web.topLeft(0, 0, view.width, view.height);
        }

        /// <summary>
        /// Runs on every close, including after a handled callback; in that case finish has already
        /// run and ignores this cancellation.
        /// </summary>
        public override void teardown() {
            base.teardown();
            // Stop the provider's page before going away.
            web.CoreWebView2?.Navigate("about:blank");
            flow.finish(null, new SignInError(SignInError.Kind.cancelled));
        }
    }

    // MARK: Result handling

    public sealed record Credentials(string idToken, string rawNonce, string fullName, string email);

    private void receive(string callback) {
        var fragmentIndex = callback.IndexOf('#');
        if (fragmentIndex < 0 ||
            !callback[..fragmentIndex].TrimEnd('/')
                .Equals("mitra://apple-sign-in",
                    StringComparison.OrdinalIgnoreCase)) {
            finish(null, new SignInError(SignInError.Kind.invalidCallback));
            return;
        }
        // '+' becomes a space before unescaping, and a part without '=' gets an empty value.
        var pairs = callback[(fragmentIndex + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split('=', 2))
            .Select(pair => (key: Uri.UnescapeDataString(pair[0]),
                value: pair.Length > 1 ? Uri.UnescapeDataString(
                    pair[1].Replace('+', ' ')) : ""))
            .ToList();
        var parameters = pairs.GroupBy(item => item.key).ToDictionary(
            group => group.Key, group => group.First().value);
        // GroupBy merges repeated keys, so a count mismatch rejects a callback with a key given
        // twice, such as two state values; the state must also equal webState.
        if (parameters.Count != pairs.Count ||
            parameters.GetValueOrDefault("state") != webState) {
            finish(null, new SignInError(SignInError.Kind.invalidCallback));
            return;
        }
        if (parameters.GetValueOrDefault("error") is { } error) {
            finish(null, new SignInError(error is "user_cancelled_authorize" or "access_denied"
                ? SignInError.Kind.cancelled : SignInError.Kind.invalidCallback));
            return;
        }
        // A missing token, an unreadable payload and a nonce claim that differs from the hash of
        // rawNonce all give missingIdentityToken.
        if (parameters.GetValueOrDefault("id_token") is not { } idToken ||
            JwtPayload(idToken)?.@string("nonce") != Sha256(rawNonce)) {
            finish(null, new SignInError(SignInError.Kind.missingIdentityToken));
            return;
        }
        // The "user" value is parsed as attributes and its "name" map gives firstName and
        // lastName; blank parts are dropped and an empty result becomes a null fullName.
        var user = parameters.GetValueOrDefault("user") is { } form
            ? form.toAttributes().map("name")
            : null;
        var fullName = string.Join(" ", new[] { user?.@string("firstName"), user?.@string("lastName") }
            .Where(part => !string.IsNullOrWhiteSpace(part)));
        finish(new Credentials(
            idToken, rawNonce, fullName.Length > 0 ? fullName : null, ResolvedEmail(idToken)), null);
    }

    // MARK: Completion

    private void finish(Credentials? credentials, Exception? error) {
        if (finished) {
            return;
        }
        finished = true;
        // Posting to the main queue keeps completion off the caller's stack, even when finish runs
        // during teardown.
        DispatchQueue.main.async(() => completion(credentials, error));
    }

    // MARK: Helpers

    private static string RandomNonce(int length) {
        // Each of the length characters is drawn uniformly from this set with a cryptographic
        // random source.
        const string charset = "0123456789ABCDEFGHIJKLMNOPQRSTUVXYZabcdefghijklmnopqrstuvwxyz-._";
        return new string(Enumerable.Range(0, length)
            .Select(_ => charset[RandomNumberGenerator.GetInt32(charset.Length)]).ToArray());
    }

    private static string Sha256(string input) =>
        Convert.ToHexStringLower(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(input)));

    private static Dictionary<string, object>? JwtPayload(string idToken) {
        var parts = idToken.Split('.');
        if (parts.Length < 2) {
            return null;
        }
        // Converts base64url to standard base64 and pads it; a 10-character segment gets (4 − 2) %
        // 4 = 2 '=' signs, and a 12-character one gets none.
        var base64 = parts[1].Replace('-', '+').Replace('_', '/');
        base64 += new string('=', (4 - base64.Length % 4) % 4);
        try {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64)).toAttributes();
        } catch (FormatException) {
            return null;
        }
    }

    /// <summary>
    /// Prefers the token's email claim, else the vault entry for its sub; candidates are trimmed,
    /// and the first non-empty one is returned, else null.
    /// </summary>
    private static string? ResolvedEmail(string idToken) {
        var payload = JwtPayload(idToken);
        return new[] { payload?.@string("email"), payload?.@string("sub") is { } sub ? Recalled(sub) : null }
            .Select(candidate => candidate?.Trim()).FirstOrDefault(candidate => !string.IsNullOrEmpty(candidate));
    }

    /// <summary>
    /// Does nothing for a blank email or a token without a subject; any existing entry is removed
    /// before adding, so each subject keeps one stored address.
    /// </summary>
    public static void remember(string email, string idToken) {
        if (email.Trim() is not { Length: > 0 } address ||
            JwtPayload(idToken)?.@string("sub") is not { Length: > 0 } subject) {
            return;
        }
        var vault = new PasswordVault();
        try { vault.Remove(vault.Retrieve(emailResource, subject)); }
        catch (Exception exception) when (exception.HResult == elementNotFound) { }
        vault.Add(new PasswordCredential(emailResource, subject, address));
    }

    private static string? Recalled(string sub) {
        try {
            var credential = new PasswordVault().Retrieve(emailResource, sub);
            // The vault leaves Password unfilled until RetrievePassword is called.
            credential.RetrievePassword();
            return credential.Password is { Length: > 0 } email ? email : null;
        } catch (Exception exception) when (exception.HResult == elementNotFound) { return null; }
    }

    /// <summary>
    /// True only for a SignInError of kind cancelled; other errors and null give false.
    /// </summary>
    public static bool isCancelled(Exception? error) =>
        error is SignInError { kind: SignInError.Kind.cancelled };

    public sealed class SignInError(SignInError.Kind kind) : Exception(kind.ToString())
    {
        public readonly Kind kind = kind;

        public enum Kind
        {
            cancelled, missingIdentityToken, invalidCallback, browserUnavailable,
        }
    }
}

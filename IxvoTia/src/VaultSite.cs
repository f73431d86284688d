using Acheron;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public sealed class VaultSite
{
    public readonly string name;
    public readonly string label;
    public readonly string origin;
    public readonly HashSet<string> allowedOrigins;
    public readonly System.Uri loginURL;

    public VaultSite(string name, string label, string origin,
                     HashSet<string> allowedOrigins, System.Uri loginURL)
    {
        this.name = name;
        this.label = label;
        this.origin = origin;
        this.allowedOrigins = allowedOrigins;
        this.loginURL = loginURL;
    }
}

public static class VaultBodyVaultSites
{
    // The canonical view of a wire body: the site's name, label, public
    // origin, allowed origins and sign-in link — or null when anything
    // doesn't hold up (an empty name, an origin or allowed origin that
    // doesn't resolve, a sign-in link outside the allowed origins).
    public static VaultSite resolved(this VaultBody body, string name)
    {
        // A name of only whitespace resolves to nothing; names are matched trimmed and lower-case.
        string normalized = name.Trim().ToLowerInvariant();
        if (normalized.Length == 0) return null;
        string siteOrigin = canonicalOrigin(body.origin);
        if (siteOrigin == null) return null;
        var origins = (body.allowedOrigins ?? new List<string>())
            .Select(canonicalOrigin).OfType<string>().ToList();
        // One allowed origin that won't resolve rejects the whole site instead of being dropped.
        if (origins.Count != (body.allowedOrigins ?? new List<string>()).Count) return null;
        // The site's own origin is always allowed, and duplicates collapse.
        var allowed = new HashSet<string> { siteOrigin };
        foreach (string origin in origins) allowed.Add(origin);
        // The sign-in link, when the export carries one: it must name the
        // site's own origin — directly, or among its allowed origins.
        var loginString = text(body.loginUrl);
        // A login url that won't parse is treated as absent, not as an error.
        System.Uri loginURL = loginString != null && System.Uri.TryCreate(
            loginString, System.UriKind.Absolute, out var url) ? url : null;
        if (loginURL != null)
        {
            string loginOrigin = VaultSites.canonicalOrigin(loginURL);
            // Its origin must be canonicalized in the same way as the allowed set, or the lookup
            // would miss.
            if (loginOrigin == null || !allowed.Contains(loginOrigin)) return null;
        }
        return new VaultSite(
            normalized, text(body.label) ?? normalized, siteOrigin, allowed, loginURL);
    }

    /// <summary>
    /// Blank or whitespace strings become null; anything else comes back trimmed.
    /// </summary>
    internal static string text(string text)
        => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    internal static string canonicalOrigin(string text)
    {
        string trimmed = VaultBodyVaultSites.text(text);
        if (trimmed == null || !System.Uri.TryCreate(trimmed, System.UriKind.Absolute, out var uri))
            return null;
        return VaultSites.canonicalOrigin(uri);
    }
}

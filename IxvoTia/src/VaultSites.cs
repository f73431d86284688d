using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace IxvoTia
{
    public static class VaultSites
    {
        /// <summary>
        /// The 6-second timeout ends in resolvedOrigin's catch, which keeps the input origin.
        /// </summary>
        private static readonly HttpClient client = new HttpClient() {  Timeout = System.TimeSpan.FromSeconds(6) };

        //! IdP hosts a brand's own apps legitimately sign in through, listed
        //! by that brand's root
        private static readonly (string[] hosts, string[] origins)[] ownSignInOrigins =
        {
            (new[] { "chatgpt.com", "openai.com" }, new[] { "https://auth.openai.com" }),
            (new[] { "google.com", "youtube.com", "gmail.com" }, new[] { "https://accounts.google.com" }),
            (new[] { "outlook.com", "office.com", "microsoft.com", "live.com", "bing.com",
                     "xbox.com", "microsoft365.com" }, new[] { "https://login.live.com",
                     "https://login.microsoftonline.com" }),
            (new[] { "apple.com", "icloud.com" }, new[] { "https://idmsa.apple.com" }),
            (new[] { "atlassian.net", "atlassian.com", "trello.com", "bitbucket.org" },
                new[] { "https://id.atlassian.com" }),
            (new[] { "adobe.com" }, new[] { "https://auth.services.adobe.com" }),
            (new[] { "hubspot.com" }, new[] { "https://app.hubspot.com" }),
            (new[] { "spotify.com" }, new[] { "https://accounts.spotify.com" }),
            (new[] { "ebay.com" }, new[] { "https://signin.ebay.com" }),
            (new[] { "intuit.com", "quickbooks.com", "turbotax.com", "creditkarma.com" },
                new[] { "https://accounts.intuit.com" }),
            (new[] { "yahoo.com" }, new[] { "https://login.yahoo.com" }),
            (new[] { "salesforce.com", "force.com" }, new[] { "https://login.salesforce.com" }),
        };

        public static readonly HashSet<string> identityProviderOrigins = new()
        {
            "https://login.salesforce.com",
            "https://test.salesforce.com",
            "https://accounts.google.com",
            "https://login.microsoftonline.com",
            "https://login.live.com",
            "https://appleid.apple.com",
            "https://idmsa.apple.com",
            "https://id.atlassian.com",
        };

        //!+ sign-in origins for the current site: the provider origins a brand's
        //! own apps sign in through, followed by allowed, without duplicates or
        //! the site itself, keeping the last four; allowed stays the fallback
        //! when the origin can't be parsed
        public static List<string> signInOrigins(string origin, List<string> allowed)
        {
            // An origin that can't be parsed, or has no host, returns allowed itself.
            if (!Uri.TryCreate(origin, UriKind.Absolute, out var url)
                || url.Host.Length == 0)
            {
                return allowed;
            }

            var host = url.Host.ToLowerInvariant();
            // The suffix match needs the dot, so "a.example.com" matches "example.com" but
            // "notexample.com" does not; every matching row adds its origins.
            var fallback = ownSignInOrigins
                .Where(pair => pair.hosts.Any(own =>
                    host == own || host.EndsWith("." + own, System.StringComparison.Ordinal)))
                .SelectMany(pair => pair.origins)
                .ToList();

            // The set is seeded with the site's own origin so that origin is dropped from the
            // output.
            var result = new HashSet<string> { origin };
            // Walking the list backwards and keeping first sightings keeps each origin's last
            // occurrence. For example, [A, B, origin, A, C, D, E] reversed is E, D, C, A, origin,
            // B, A; filtering leaves E, D, C, A, B; reversing gives B, A, C, D, E; TakeLast keeps
            // A, C, D, E.
            return fallback.Concat(allowed)
                .Reverse()
                .Where(result.Add)
                .ToList()
                .Reverse<string>()
                .TakeLast(4)
                .ToList();
        }

        //!+ https origin of a URL with its host lowercased and a non-default
        //! port kept; null for anything that isn't an absolute https URL
        public static string canonicalOrigin(Uri url)
        {
            if (url.IsAbsoluteUri == false
                || url.Scheme.ToLowerInvariant() != "https"
                || url.Host.Length == 0)
            {
                return null;
            }

            var origin = url.Host.ToLowerInvariant();
            return url.IsDefaultPort ? "https://" + origin : $"https://{origin}:{url.Port}";
        }

        public static async Task<string> resolvedOrigin(string origin)
        {
            // The trailing slash makes the probe target the site root.
            if (Uri.TryCreate(origin + "/", UriKind.Absolute, out var probe) == false)
            {
                return origin;
            }

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Head, probe))
                using (var response = await client.SendAsync(request))
                {
                    if (response.RequestMessage?.RequestUri is { } landed
                        && canonicalOrigin(landed) is { } resolved
                        && landed.Host.ToLowerInvariant().Contains('.')
                        && sameSite(origin, resolved))
                    {
                        return resolved;
                    }
                }
            }
            catch (System.Exception)
            { }

            // Timeouts, network errors and rejected targets all return the input unchanged.
            return origin;
        }

        public static bool sameSite(string a, string b)
        {
            string strip(string host) =>
                host.StartsWith("www.", System.StringComparison.Ordinal) ? host.Substring(4) : host;
            if (Uri.TryCreate(a, UriKind.Absolute, out var ua) == false || ua.Host.Length == 0)
            {
                return false;
            }
            if (Uri.TryCreate(b, UriKind.Absolute, out var ub) == false || ub.Host.Length == 0)
            {
                return false;
            }
            return strip(ua.Host.ToLowerInvariant()) == strip(ub.Host.ToLowerInvariant());
        }
    }
}

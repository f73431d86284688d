using System;
using System.Linq;
using System.Text;

namespace IxvoTia
{
	// One card's image reference. Accepted only as a path or URL to the calls service's signing
	// endpoint whose single "path" parameter is the card's own object path —
	// "<root>/chat-card-images/<cardId>.jpg" for call cards, "<root>/browser-screenshots/<uuid>.jpg"
	// for browser cards. The signing URL is then rebuilt against the configured service origin.
	public sealed record MessageCardImageReference(string cardId, string objectPath, Uri url)
	{
		public static MessageCardImageReference from(string rawValue, string cardId, string kind = "generic")
		{
			// The configured origin must be an absolute https URL with no user info or fragment;
			// any other origin rejects every reference.
			if (!Uri.TryCreate(Config.callsServiceURLString, UriKind.Absolute, out Uri origin) ||
				origin.Scheme.ToLowerInvariant() != "https" ||
				(!String.IsNullOrEmpty(origin.UserInfo)) ||
				(!String.IsNullOrEmpty(origin.Fragment))) {
				return null;
			}
			var originHost = origin.Host.ToLowerInvariant();
			var originPath = origin.AbsolutePath.Trim('/');
			var signatureEndpoint = originPath.Length > 0 ? $"/{originPath}/media/sign" : "/media/sign";

			// Browser cards are keyed by a UUID, all other cards by a chat card id.
			if (!((kind == "browser") ? Guid.TryParse(cardId, out Guid _) : isChatCardId(cardId)) ||
				 rawValue == null || (Encoding.UTF8.GetByteCount(rawValue) > 2048) || rawValue.Contains('#')) {
				return null;
			}
			string scheme = null, host = null, userInfo = null;
			int? port = null;
			string path, query;
			// A leading '/' means a path relative to the configured origin; scheme, host and port
			// stay null.
			if (rawValue.StartsWith('/')) {
				var questionMark = rawValue.IndexOf('?');
				path = (questionMark < 0) ? rawValue : rawValue.Substring(0, questionMark);
				query = (questionMark >= 0) ? rawValue.Substring(questionMark + 1) : "";
			} else if (Uri.TryCreate(rawValue, UriKind.Absolute, out Uri target)) {
				scheme = target.Scheme.ToLowerInvariant();
				host = target.Host.ToLowerInvariant();
				port = target.Port;
				userInfo = target.UserInfo;
				path = target.AbsolutePath;
				query = target.Query.TrimStart('?');
			} else {
				return null;
			}
			// The path must equal the endpoint exactly, case-sensitively and with no trailing
			// slash.
			if ((!String.IsNullOrEmpty(userInfo)) || (path != signatureEndpoint)) { return null; }
			string[] parameters = query.Split('&', StringSplitOptions.RemoveEmptyEntries);

			// exactly one parameter, and it must be the path
			if (parameters.Length != 1 || !parameters[0].StartsWith("path=", StringComparison.Ordinal)) {
				return null;
			}
			// Strips the 5 characters of "path=". For example "path=r%2Fchat-card-images%2Fc.jpg"
			// gives "r/chat-card-images/c.jpg".
			string objectPath = Uri.UnescapeDataString(parameters[0].Substring(5));
			string[] segments = objectPath.Split('/');
			if (kind == "browser") {
				// Browser objects: "<root>/browser-screenshots/<uuid>.jpg", three segments, where
				// the uuid need not equal cardId.
				if ((segments.Length != 3) || (segments[1] != "browser-screenshots") ||
					(!segments[2].EndsWith(".jpg", StringComparison.Ordinal)) ||
					(!Guid.TryParse(segments[2].Substring(0, segments[2].Length - 4), out Guid _))) {
					return null;
				}
			} else if (segments.Length != 3 || !objectPath.EndsWith("/chat-card-images/" + cardId + ".jpg", StringComparison.Ordinal)) {
				return null;
			}
			// An absolute URL must match the origin's host and port over https. The one exception
			// is a fixed host, accepted only when the origin host matches the given pattern.
			bool isDefaultOrigin = string.IsNullOrEmpty(scheme) && string.IsNullOrEmpty(host) && !(port is int);
			bool isCanonicalRevision = scheme == "https" && host == originHost && (port is int p) && p == origin.Port;
			bool isPinnedRevision = originHost.StartsWith("newdata---calls-dev-service-", StringComparison.Ordinal) &&
				originHost.EndsWith(".run.app", StringComparison.Ordinal) && scheme == "https" &&
				host == "calls.dev.service.example" && (port is int pinnedPort && pinnedPort == origin.Port);
			if (!isDefaultOrigin && !isCanonicalRevision && !isPinnedRevision) { return null; }
			// The URL is rebuilt from the configured origin and the re-escaped path, so nothing
			// else in the raw value carries through.
			return new MessageCardImageReference(cardId, objectPath,
				new Uri($"{origin.Scheme}://{origin.Authority}{signatureEndpoint}?path={Uri.EscapeDataString(objectPath)}"));
		}

		public bool belongs(string to) => (objectPath.Split('/')[0] == to); // whether the object path sits under the given root

		// Exactly "chat_card_" followed by 24 lowercase hex digits.
		internal static bool isChatCardId(string cardId)
		{
			const string hex = "0123456789abcdef";
			return cardId.StartsWith("chat_card_", StringComparison.Ordinal) &&
				cardId.Length == 34 &&
				cardId.Substring(10).All(c => hex.Contains(c));
		}
	}

	// One card's link-preview reference: an https URL without user info, on a public host, and never
	// the media signing endpoint.
	public sealed record MessageCardLinkPreviewReference(string cardId, Uri url)
	{
		public static MessageCardLinkPreviewReference from(string rawValue, string cardId)
		{
			if (!MessageCardImageReference.isChatCardId(cardId)) { return null; }
			if (rawValue == null || Encoding.UTF8.GetByteCount(rawValue) > 2048 ||
				!Uri.TryCreate(rawValue, UriKind.Absolute, out Uri url) ||
				url.Scheme.ToLowerInvariant() != "https" ||
				!String.IsNullOrEmpty(url.UserInfo)) {
				return null;
			}
			string host = url.Host.ToLowerInvariant();
			// Refuses the signing endpoint so a preview cannot fetch private media.
			if (host.Length == 0 || isBlockedHost(host) || url.AbsolutePath.EndsWith("/media/sign", StringComparison.Ordinal)) {
				return null;
			}
			return new MessageCardLinkPreviewReference(cardId, url);
		}

		// Literal hosts only — loopback, local, metadata endpoints, IPv6 and dotted-quad IP literals
		// are refused. Never DNS-resolved.
		internal static bool isBlockedHost(string host)
		{
			if ((host == "localhost") || (host == "127.0.0.1") || (host == "0.0.0.0") ||
				(host == "::1") || (host == "169.254.169.254") || (host == "metadata.google.internal") ||
				host.EndsWith(".localhost", StringComparison.Ordinal) ||
				host.EndsWith(".local", StringComparison.Ordinal) || host.Contains(':')) {
				return true;
			}
			string[] octets = host.Split('.');
			return (octets.Length == 4) && octets.All(part => (part.Length >= 1) && (part.Length <= 3) && part.All(char.IsDigit));
		}
	}

	// The loaded form of a link preview: just the hero image.
	public sealed record MessageCardLinkPreview(Acheron.Image heroImage);
}

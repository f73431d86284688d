using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

/// <summary>
/// A Confidential Space token bound to one nonce, one key and one image's digest - the evidence checked
/// before this device lets anything near a vault key. Google's key set is the only thing trusted outside
/// the TEE.
/// </summary>
public static class VaultEnclaveAttestation {
	const string issuer = "https://confidentialcomputing.googleapis.com";
	const string jwksURL = "https://www.googleapis.com/service_accounts/v1/metadata/jwk/signer@confidentialspace-sign.iam.gserviceaccount.com";

	public sealed class Rejected : Exception { public Rejected() : base("rejected") {} }

	/// <summary>
	/// Returns the decoded public key. The key set's URL named by the discovery document must be the fixed
	/// one, so a response cannot name a key that was never Google's.
	/// </summary>
	public static async Task<byte[]> verify(
		Dictionary<string, object?> envelope,
		string nonce,
		string expectedDigest,
		string? expectedOwner = null
	) {
		// 71 is "sha256:" (7) plus 64 hex digits. The key id must be the lowercase hex SHA-256 of
		// the 32-byte public key, tying the nonce check below to this exact key.
		if (!expectedDigest.StartsWith("sha256:", StringComparison.Ordinal) || expectedDigest.Length != 71
			|| envelope.@string("publicKey") is not string publicKeyText
			|| standard(publicKeyText) is not byte[] publicKey || publicKey.Length != 32
			|| envelope.@string("keyId") is not string keyId
			|| Convert.ToHexStringLower(SHA256.HashData(publicKey)) != keyId
			|| envelope.@string("token") is not string token
			|| global::System.Text.Encoding.UTF8.GetByteCount(token) >= 24_000
		) throw new Rejected();

		var parts = token.Split('.');

		// alg must be RS256 and crit absent, and kid must select a key - before any key fetch, so a refused
		// token costs nothing.
		if (parts.Length != 3
			|| decode(parts[0]) is not byte[] headerBytes
			|| json(headerBytes) is not Dictionary<string, object?> header
			|| header.@string("alg") != "RS256"
			|| header.ContainsKey("crit")
			|| header.@string("kid") is not string kid
			|| decode(parts[2]) is not byte[] signature
		) throw new Rejected();

		// The discovery document is fetched fresh from the fixed issuer each time, with no cached
		// copy.
		var discovery = await dictionary(issuer + "/.well-known/openid-configuration");
		if (discovery.@string("jwks_uri") is not string jwksUri || jwksUri != jwksURL) throw new Rejected();
		var keys = await dictionary(jwksUri);
		// More than 20 keys is refused to bound the search.
		if (keys.maps("keys") is not List<Dictionary<string, object?>> entries || entries.Count > 20) throw new Rejected();
		if (entries.FirstOrDefault(key => key.@string("kid") == kid && key.@string("kty") == "RSA") is not Dictionary<string, object?> key
				|| key.@string("n") is not string modulusText
				|| key.@string("e") is not string exponentText
				|| decode(modulusText) is not byte[] modulus || modulus.Length < 256
				|| decode(exponentText) is not byte[] exponent
		) throw new Rejected();
		using var rsa = RSA.Create();
		rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
		// The signature covers the header and payload text exactly as received, so it is checked
		// before the payload is decoded or trusted.
		if (!rsa.VerifyData(
				global::System.Text.Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), signature,
				HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
			|| decode(parts[1]) is not byte[] payloadBytes
			|| json(payloadBytes) is not { } claims
		) throw new Rejected();
		validateClaims(claims, nonce, keyId, expectedDigest, new Date().timeIntervalSince1970);
		// When an owner is given, it must appear among the token's nonces as well.
		if (expectedOwner is not null
			&& claims.strings("eat_nonce")?.Contains(expectedOwner) != true) throw new Rejected();
		return publicKey;
	}

	public static void validateClaims(
		Dictionary<string, object?> claims,
		string nonce,
		string keyId,
		string expectedDigest,
		double now
	) {
		// eat_nonce may be an array or a single string; both become a list.
		var nonces = claims.strings("eat_nonce") ?? (claims.@string("eat_nonce") is string single ? [single] : []);
		var submods = claims.map("submods");

		if (claims.@string("iss") != issuer || claims.@string("aud") != "https://audience.vault-client.example") throw new Rejected();
		if (!(claims.@double("exp") is double exp) || exp <= now) throw new Rejected();
		// Issue time may be up to 30 seconds ahead for clock skew and no older than 5 minutes, so
		// a stale token cannot be replayed.
		if (!(claims.@double("iat") is double issued) || issued > now + 30 || issued <= now - 300) throw new Rejected();
		// nbf is optional; when present it gets the same 30-second allowance.
		if (claims.@double("nbf") is double notBefore && notBefore > now + 30) throw new Rejected();

		// The attester ran our verifier in this image, under this project, with its boot intact; the image
		// binds both that and the exact digest; and the nonce names this key.
		if (claims.@string("swname") != "CONFIDENTIAL_SPACE"
			|| claims.@string("hwmodel") != "GCP_INTEL_TDX"
			|| claims.@string("dbgstat") != "disabled-since-boot"
			|| claims.@bool("secboot") != true
			|| submods?.map("gce")?.@string("project_id") != "YOUR_GCP_PROJECT_ID"
			|| submods?.map("container") is not { } container || !imageTrusted(container, expectedDigest)
			|| ((submods?.map("confidential_space") is { } space
					&& space.strings("support_attributes") is { } attributes)
				&& !attributes.Contains("USABLE"))
			|| !nonces.Contains(nonce) || !nonces.Contains(keyId)
		) throw new Rejected();
	}

	/// <summary>The image digest this TEE is running, else a signature by Mitra's own key.</summary>
	public static bool imageTrusted(Dictionary<string, object?> container, string expectedDigest) {
		const string key = "19e6d7d155cf47db42d432227b07a2eb5e877e9a33477f330248793f7732d929";
		if (container.@string("image_digest") == expectedDigest) return true;
		// Signature lists over 20 are refused; only the key id and algorithm are compared.
		if (container.maps("image_signatures") is not { } signatures || signatures.Count > 20) return false;
		return signatures.Any(signature => signature.@string("key_id") == key
			&& signature.@string("signature_algorithm") == "ECDSA_P256_SHA256");
	}

	static async Task<Dictionary<string, object?>> dictionary(string url) {
		using var request = new HttpRequestMessage(HttpMethod.Get, url);
		// no-store keeps key material from being answered out of a cache.
		request.Headers.CacheControl = new CacheControlHeaderValue { NoStore = true };
		using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
		using var response = await Wrapper.sharedClient.SendAsync(request, timeout.Token);
		var data = await response.Content.ReadAsByteArrayAsync(timeout.Token);
		// The final URI must equal the one asked for, so a redirect to another host is refused.
		if (response.StatusCode != System.Net.HttpStatusCode.OK
			|| response.RequestMessage?.RequestUri?.AbsoluteUri != new Uri(url).AbsoluteUri
			|| data.Length >= 64_000
			|| json(data) is not { } document
		) throw new Rejected();
		return document;
	}

	static Dictionary<string, object?>? json(byte[] data) =>
		JSON.parse(global::System.Text.Encoding.UTF8.GetString(data)) as Dictionary<string, object?>;

	static byte[]? standard(string text) {
		try { return Convert.FromBase64String(text); } catch (FormatException) { return null; }
	}

	/// <summary>
	/// Turns base64url into standard Base64 and restores padding; a 6-character text gets 2 '='.
	/// </summary>
	static byte[]? decode(string text) => standard(text.Replace("-", "+").Replace("_", "/")
		+ new string('=', (4 - text.Length % 4) % 4));
}

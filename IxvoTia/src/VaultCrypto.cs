using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Acheron;
using Windows.Security.Credentials;

namespace IxvoTia;

/// <summary>
/// The password manager's key: one AES-256 key in the OS credential store, unprefixed cyphertext for
/// ordinary entries, and <c>vc1</c> for card numbers. The credential stored in the OS store is the key's
/// Base64.
/// </summary>
public static class VaultCrypto {
	/// <summary>Account id used for the per-account key name. Empty means single account mode.</summary>
	public static Func<string> accountId = () => "";

	static readonly object gate = new();
	const string service = "com.misaren.mitra.vault";
	const string legacyAccount = "primary-key";
	static string sharedAccount => "account-key-" + accountId();

	/// <summary>
	/// HRESULT the credential store reports when no credential matches; treated as "no key yet"
	/// rather than a failure.
	/// </summary>
	const int elementNotFound = unchecked((int)0x80070490);
	const int gcmNonceSize = 12;

	/// <summary>
	/// Per-account key from the OS credential store, else the legacy single-account key, else generate
	/// one and store it as the legacy key. Generation is gated so two concurrent callers cannot each mint a
	/// different key and seal one of them away.
	/// </summary>
	public static byte[] key() {
		lock (gate) {
			var shared = sharedKey;
			if (shared != null) return shared;
			var legacy = loadKey(legacyAccount);
			if (legacy != null) return legacy;
			var generated = RandomNumberGenerator.GetBytes(32);
			storeKey(generated, legacyAccount);
			return generated;
		}
	}

	/// <summary>Account key first, legacy key as the read fallback.</summary>
	public static List<byte[]> keys() => (new[] { sharedKey, legacyKey }).OfType<byte[]>().ToList();

	/// <summary>The current account's key; null when there is no current account.</summary>
	public static byte[]? sharedKey => accountId().Length == 0 ? null : loadKey(sharedAccount);

	/// <summary>The key generated before multi-account.</summary>
	public static byte[]? legacyKey => loadKey(legacyAccount);

	public static bool hasKey {
		get { try { return keys().Count > 0; } catch { return false; } }
	}

	/// <summary>Store the account's shared key, replacing any earlier one.</summary>
	public static void storeSharedKey(byte[] key) {
		lock (gate) { storeKey(key, sharedAccount); }
	}

	/// <summary>One credential per account, holding the key's Base64.</summary>
	static void storeKey(byte[] key, string account) {
		try {
			new PasswordVault().Add(new PasswordCredential(service, account,
					Convert.ToBase64String(key)));
		} catch (Exception error) {
			throw new VaultCryptoError.KeychainFailure(error.HResult);
		}
	}

	/// <summary>Read the key for <paramref name="account"/>; null when there is none yet.</summary>
	static byte[]? loadKey(string account) {
		try {
			var credential = new PasswordVault().Retrieve(service, account);
			credential.RetrievePassword();
			return Convert.FromBase64String(credential.Password);
		} catch (Exception error) when (error.HResult == elementNotFound) {
			return null;
		} catch (Exception error) {
			throw new VaultCryptoError.KeychainFailure(error.HResult);
		}
	}

	/// <summary>Remove the keys; cyphertext sealed under them can no longer be opened.</summary>
	public static void destroyKey() {
		foreach (var account in new[] { legacyAccount, sharedAccount }) try {
			var vault = new PasswordVault();
			vault.Remove(vault.Retrieve(service, account));
		} catch (Exception error) when (error.HResult == elementNotFound) { } catch (Exception error) {
			throw new VaultCryptoError.KeychainFailure(error.HResult);
		}
	}

	/// <summary>Seal a live entry into its stored form.</summary>
	public static string seal(VaultEntry entry) => seal(entry, key());

	public static string seal(VaultEntry entry, byte[] encryptionKey) {
		// A card entry must be valid and carry none of the login fields.
		if (entry.kind == VaultEntryKind.creditCard && (!entry.isValid
				|| entry.username.Length > 0 || entry.secret.Length > 0 || entry.origin.Length > 0
				|| entry.note.Length > 0))
			throw new VaultCryptoError.InvalidEntry();
		var plaintext = Encoding.UTF8.GetBytes(Acheron.StringAcheron.toJSON(entry.toJSON(), false));
		var nonce = RandomNumberGenerator.GetBytes(gcmNonceSize);
		using var gcm = new AesGcm(encryptionKey, 16);
		// Layout is nonce (12) | cyphertext | tag (16); a 100-byte plaintext gives 128 bytes
		// before Base64.
		var combined = new byte[nonce.Length + plaintext.Length + 16];
		gcm.Encrypt(nonce, plaintext, combined.AsSpan(nonce.Length, plaintext.Length),
				combined.AsSpan(nonce.Length + plaintext.Length, 16));
		// The nonce is copied in after encryption; Encrypt writes only the cyphertext and tag
		// spans, so the first 12 bytes are untouched.
		nonce.CopyTo(combined, 0);
		// The vc1 prefix marks card entries so open can reject an entry whose kind does not match
		// its prefix.
		return (entry.kind == VaultEntryKind.creditCard ? "vc1." : "") + Convert.ToBase64String(combined);
	}

	/// <summary>
	/// Open a stored entry. Tries the account key, then the legacy key.
	/// </summary>
	public static VaultEntry open(string cyphertext) {
		// Reported when no key exists at all, so callers see the same failure as a missing
		// credential.
		Exception lastError = new VaultCryptoError.KeychainFailure(elementNotFound);
		foreach (var key in keys()) {
			try { return open(cyphertext, key); }
			catch (Exception error) { lastError = error; }
		}
		// Only the last key's error surfaces; earlier failures are dropped.
		throw lastError;
	}

	static bool hasBrowserPart(string cyphertext) =>
		cyphertext.StartsWith("cs1.", StringComparison.Ordinal) ||
		cyphertext.StartsWith("cc1.", StringComparison.Ordinal) ||
		cyphertext.StartsWith("ci1.", StringComparison.Ordinal);

	/// <summary>
	/// The cyphertext resealed from one key to another, or null when it already opens under the new key
	/// or does not open under the old one.
	/// </summary>
	public static string? reseal(string cyphertext, byte[] from, byte[] to) {
		// An attested envelope keeps its first four parts; only the device copy is resealed.
		if (opens(cyphertext, to) is null) {
			if (opens(cyphertext, from) is not VaultEntry entry) return null;
			var resealed = seal(entry, to);
			if (!hasBrowserPart(cyphertext)) return resealed;
			// Parts 0-3 are version, key id, encapsulated key and enclave cyphertext; they stay
			// byte-for-byte and only part 4 and beyond is replaced. Base64 never contains '.', so
			// the split is exact.
			return string.Join(".", cyphertext.Split('.')[..4]) + "." + resealed;
		}
		return null;
	}

	static VaultEntry? opens(string cyphertext, byte[] key) {
		try { return open(cyphertext, key); } catch (Exception) { return null; }
	}

	public static VaultEntry open(string cyphertext, byte[] encryptionKey) {
		if (hasBrowserPart(cyphertext)) {
			var attested = cyphertext.Split('.');
			// The device copy starts at part 4; an envelope without it has nothing this key can
			// open.
			if (attested.Length < 5 || attested[4].Length == 0) throw new VaultCryptoError.MalformedCyphertext();
			// Rejoining keeps a vc1 prefix on the device copy, so the card check still applies.
			return open(string.Join(".", attested[4..]), encryptionKey);
		}
		var isCard = cyphertext.StartsWith("vc1.", StringComparison.Ordinal);
		var body = isCard ? cyphertext[4..] : cyphertext;
		byte[] combined;
		try { combined = Convert.FromBase64String(body); }
		catch (FormatException) { throw new VaultCryptoError.MalformedCyphertext(); }
		// Anything shorter than nonce plus tag cannot hold even an empty plaintext.
		if (combined.Length < gcmNonceSize + 16) throw new VaultCryptoError.MalformedCyphertext();
		var plaintext = new byte[combined.Length - gcmNonceSize - 16];
		using var gcm = new AesGcm(encryptionKey, 16);
		// Decrypt throws on a wrong key or altered bytes, which is what lets open try the next
		// key.
		gcm.Decrypt(combined.AsSpan(0, gcmNonceSize), combined.AsSpan(gcmNonceSize, plaintext.Length),
				combined.AsSpan(combined.Length - 16, 16), plaintext);
		if (JSON.parse(Encoding.UTF8.GetString(plaintext)) is not Dictionary<string, object?> dict
				|| VaultEntry.fromJSON(dict) is not VaultEntry entry)
			throw new VaultCryptoError.MalformedCyphertext();
		// The prefix and the decrypted kind must agree, so a card cannot be relabelled as an
		// ordinary entry or the reverse.
		if (isCard != (entry.kind == VaultEntryKind.creditCard))
			throw new VaultCryptoError.MalformedCyphertext();
		return entry;
	}
}

/*
 * Seals plaintext to an attested public key with HPKE and returns a five-part dot-joined record:
 * version tag, key id, encapsulated key, cyphertext, then the caller's device copy. The HPKE info
 * binds user, lowercased vault id and, for cs1 only, the normalized origin, so opening under other
 * values fails.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using Acheron;

namespace IxvoTia;

public static class VaultEnclaveSeal {
	public sealed class InvalidOrigin : Exception { public InvalidOrigin() : base("invalidOrigin") {} }

	/// <summary>
	/// Return a JSON-safe value.
	/// </summary>
	public static string seal(
		byte[] plaintext,
		byte[] publicKey,
		string userId,
		string vaultId,
		string origin,
		string deviceCopy
	) {
		if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri) || uri.Scheme.ToLowerInvariant() != "https" ||
			uri.UserInfo.Length > 0 || uri.Port != 443 || uri.Host.Length == 0 || uri.Host.EndsWith('.') ||
			uri.HostNameType == UriHostNameType.IPv6) throw new InvalidOrigin();
		var normalized = "https://" + uri.Host.ToLowerInvariant();
		var info = global::System.Text.Encoding.UTF8.GetBytes(JSON.stringify(
			new List<object?> { "mitra-vault-cs1", userId, vaultId.ToLowerInvariant(), normalized },
			false));
		var (encapsulated, cyphertext) = HPKE.seal(plaintext, publicKey, info);
		// Lowercase hex SHA-256 of the key, the same keyId form VaultEnclaveAttestation.verify
		// checks.
		var keyId = Convert.ToHexStringLower(SHA256.HashData(publicKey));
		// Standard Base64 has no dots, so the first four parts split cleanly, and VaultCrypto.open
		// rejoins everything after the fourth dot as the device copy.
		return string.Join(".", [
			"cs1",
			keyId,
			Convert.ToBase64String(encapsulated),
			Convert.ToBase64String(cyphertext),
			deviceCopy
		]);
	}

	/// <summary>Seal a card number.</summary>
	public static string sealCard(
		byte[] plaintext,
		byte[] publicKey,
		string userId,
		string vaultId,
		string deviceCopy
	) => sealForUser("cc1", plaintext, publicKey, userId, vaultId, deviceCopy);

	/// <summary>Seal a vault item.</summary>
	public static string sealItem(
		byte[] plaintext,
		byte[] publicKey,
		string userId,
		string vaultId,
		string deviceCopy
	) => sealForUser("ci1", plaintext, publicKey, userId, vaultId, deviceCopy);

	/// <summary>Seal a record bound to a signed-in user for another client to decrypt.</summary>
	static string sealForUser(
		string version,
		byte[] plaintext,
		byte[] publicKey,
		string userId,
		string vaultId,
		string deviceCopy
	) {
		// The version inside the info keeps cc1 and ci1 records from opening as each other.
		var info = global::System.Text.Encoding.UTF8.GetBytes(JSON.stringify(
			new List<object?> { "mitra-vault-" + version, userId, vaultId.ToLowerInvariant() }, false));
		var (encapsulated, cyphertext) = HPKE.seal(plaintext, publicKey, info);
		var keyId = Convert.ToHexStringLower(SHA256.HashData(publicKey));
		return string.Join(".", [
			version,
			keyId,
			Convert.ToBase64String(encapsulated),
			Convert.ToBase64String(cyphertext),
			deviceCopy
		]);
	}
}

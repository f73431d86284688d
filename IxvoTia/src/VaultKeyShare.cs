using System.Security.Cryptography;
using System.Text;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Hands the vault's account key from a device that holds it to one that doesn't. The key is
/// sealed (HPKE) to the arriving device's public key and bound to the user, that device and the
/// key's id, so a box opens only on the device it was made for and only as the key it names. A box
/// is the Base64 of the encapsulated key, a dot, then the Base64 of the ciphertext.
/// </summary>
public static class VaultKeyShare
{
    public static string seal(byte[] key, byte[] recipient, string userId, string deviceId)
    {
        var (encapsulated, ciphertext) = HPKE.seal(key, recipient, info(keyId(key), userId, deviceId));
        return Convert.ToBase64String(encapsulated) + "." + Convert.ToBase64String(ciphertext);
    }

    /// <summary>
    /// Opens a box with this device's private key. A box for another device, user or key, or one
    /// that was altered, throws.
    /// </summary>
    public static byte[] open(string box, string keyId, byte[] privateKey, string userId, string deviceId)
    {
        var parts = box.Split('.');
        if (parts.Length != 2) throw new VaultCryptoError.MalformedCyphertext();
        byte[] key;
        try { key = HPKE.open(Convert.FromBase64String(parts[0]), Convert.FromBase64String(parts[1]), privateKey, info(keyId, userId, deviceId)); }
        catch (Exception error) when (error is FormatException or CryptographicException) { throw new VaultCryptoError.MalformedCyphertext(); }
        // The key inside must be the one the box names; the info binding already covers this, and
        // the check keeps a wrong id from ever being stored.
        if (key.Length != 32 || VaultKeyShare.keyId(key) != keyId) throw new VaultCryptoError.MalformedCyphertext();
        return key;
    }

    /// <summary>Lowercase hex SHA-256 of the key: names a key without revealing it.</summary>
    public static string keyId(byte[] key) => Convert.ToHexStringLower(SHA256.HashData(key));

    /// <summary>
    /// Six digits derived from a device's public key, shown on the arriving device and on the one
    /// approving it, so the person can check both talk about the same device: "123 456".
    /// </summary>
    public static string verificationCode(byte[] publicKey)
    {
        var digest = SHA256.HashData(publicKey);
        var number = ((uint)digest[0] << 24 | (uint)digest[1] << 16 | (uint)digest[2] << 8 | digest[3]) % 1_000_000;
        var digits = number.ToString("D6");
        return digits[..3] + " " + digits[3..];
    }

    static byte[] info(string keyId, string userId, string deviceId) =>
        Encoding.UTF8.GetBytes(JSON.stringify(new List<object?> { "mitra-vault-key-share1", userId, deviceId.ToLowerInvariant(), keyId }, false));
}

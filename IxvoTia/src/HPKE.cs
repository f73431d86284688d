using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Math.EC.Rfc7748;

namespace IxvoTia;

/// <summary>
/// Hybrid public key encryption (RFC 9180), base mode, with the suite DHKEM(X25519, HKDF-SHA256),
/// HKDF-SHA256 and AES-256-GCM. Keys are raw 32-byte X25519 keys: a device key is 32 random bytes
/// used as the private key, and the enclave publishes its 32-byte public key. Each seal is a
/// single-shot context: one message under a fresh ephemeral key, no associated data.
/// </summary>
public static class HPKE
{
    const ushort kemId = 0x0020, kdfId = 0x0001, aeadId = 0x0002;
    const int keyLength = 32, nonceLength = 12, tagLength = 16;

    static readonly byte[] kemSuite = suite("KEM", kemId);
    static readonly byte[] hpkeSuite = suite("HPKE", kemId, kdfId, aeadId);

    /// <summary>The public key that goes with a 32-byte private key.</summary>
    public static byte[] publicKey(byte[] privateKey)
    {
        var key = new byte[X25519.PointSize];
        X25519.GeneratePublicKey(privateKey, key);
        return key;
    }

    /// <summary>
    /// Encrypts plaintext to the holder of publicKey's private key. info binds the message to its
    /// purpose: opening with any other info fails. Returns the encapsulated ephemeral key and the
    /// ciphertext (with its 16-byte tag appended); both are needed to open.
    /// </summary>
    public static (byte[] encapsulated, byte[] ciphertext) seal(byte[] plaintext, byte[] publicKey, byte[] info)
    {
        if (publicKey.Length != X25519.PointSize) throw new CryptographicException("invalid public key");
        var ephemeral = RandomNumberGenerator.GetBytes(X25519.ScalarSize);
        var encapsulated = HPKE.publicKey(ephemeral);
        var sharedSecret = encapsulate(dh(ephemeral, publicKey), encapsulated, publicKey);
        var (key, nonce) = keySchedule(sharedSecret, info);
        var ciphertext = new byte[plaintext.Length + tagLength];
        using var gcm = new AesGcm(key, tagLength);
        gcm.Encrypt(nonce, plaintext, ciphertext.AsSpan(0, plaintext.Length), ciphertext.AsSpan(plaintext.Length));
        return (encapsulated, ciphertext);
    }

    /// <summary>
    /// The reverse of seal for the holder of the private key; throws when the key, the info or the
    /// bytes differ from the ones sealed.
    /// </summary>
    public static byte[] open(byte[] encapsulated, byte[] ciphertext, byte[] privateKey, byte[] info)
    {
        if (encapsulated.Length != X25519.PointSize || ciphertext.Length < tagLength) throw new CryptographicException("malformed box");
        var sharedSecret = encapsulate(dh(privateKey, encapsulated), encapsulated, publicKey(privateKey));
        var (key, nonce) = keySchedule(sharedSecret, info);
        var plaintext = new byte[ciphertext.Length - tagLength];
        using var gcm = new AesGcm(key, tagLength);
        gcm.Decrypt(nonce, ciphertext.AsSpan(0, plaintext.Length), ciphertext.AsSpan(plaintext.Length), plaintext);
        return plaintext;
    }

    static byte[] dh(byte[] privateKey, byte[] publicKey)
    {
        var secret = new byte[X25519.PointSize];
        // An all-zero result means a low-order public key; RFC 9180 requires refusing it.
        if (!X25519.CalculateAgreement(privateKey, publicKey, secret)) throw new CryptographicException("invalid public key");
        return secret;
    }

    /// <summary>DHKEM's ExtractAndExpand over the DH result and both public keys.</summary>
    static byte[] encapsulate(byte[] dh, byte[] encapsulated, byte[] recipient)
    {
        var prk = labeledExtract(kemSuite, [], "eae_prk", dh);
        return labeledExpand(kemSuite, prk, "shared_secret", [.. encapsulated, .. recipient], 32);
    }

    /// <summary>The base-mode key schedule: no pre-shared key, so its id and the psk are empty.</summary>
    static (byte[] key, byte[] nonce) keySchedule(byte[] sharedSecret, byte[] info)
    {
        byte[] context = [0, .. labeledExtract(hpkeSuite, [], "psk_id_hash", []), .. labeledExtract(hpkeSuite, [], "info_hash", info)];
        var secret = labeledExtract(hpkeSuite, sharedSecret, "secret", []);
        return (labeledExpand(hpkeSuite, secret, "key", context, keyLength), labeledExpand(hpkeSuite, secret, "base_nonce", context, nonceLength));
    }

    static byte[] labeledExtract(byte[] suiteId, byte[] salt, string label, byte[] ikm) =>
        HKDF.Extract(HashAlgorithmName.SHA256, [.. "HPKE-v1"u8, .. suiteId, .. Encoding.ASCII.GetBytes(label), .. ikm], salt);

    static byte[] labeledExpand(byte[] suiteId, byte[] prk, string label, byte[] info, int length)
    {
        var size = new byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(size, (ushort)length);
        return HKDF.Expand(HashAlgorithmName.SHA256, prk, length, [.. size, .. "HPKE-v1"u8, .. suiteId, .. Encoding.ASCII.GetBytes(label), .. info]);
    }

    static byte[] suite(string name, params ushort[] ids)
    {
        var suite = new List<byte>(Encoding.ASCII.GetBytes(name));
        foreach (var id in ids) suite.AddRange([(byte)(id >> 8), (byte)id]);
        return suite.ToArray();
    }
}

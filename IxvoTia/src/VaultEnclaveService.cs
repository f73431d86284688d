using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Acheron;

namespace IxvoTia;

/// <summary>
/// The vault enclave: a Confidential Space service that can open what is sealed to its key, for
/// the browser and the vault's logins and cards. Its key is only ever taken from a fresh,
/// attested envelope (VaultEnclaveAttestation) bound to a nonce chosen here and to the image this
/// build trusts. Without a trusted image digest nothing is sealed to the enclave.
/// </summary>
public static class VaultEnclaveService
{
    /// <summary>The enclave image this build trusts: "sha256:" and 64 hex digits.</summary>
    const string imageDigest = "YOUR_ENCLAVE_IMAGE_DIGEST";

    public static bool isConfigured =>
        imageDigest.StartsWith("sha256:", StringComparison.Ordinal) && imageDigest.Length == 71
        && imageDigest[7..].All(Uri.IsHexDigit);

    /// <summary>
    /// Asks the service for its attested key under a new nonce and returns the 32-byte public key
    /// once the attestation checks out; throws otherwise.
    /// </summary>
    public static async Task<byte[]> recipientKey()
    {
        if (!isConfigured) throw new VaultEnclaveAttestation.Rejected();
        var token = await Firebase.idToken()
            ?? throw new HttpRequestException("userAuthenticationRequired", null, HttpStatusCode.Unauthorized);
        var nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        using var request = new HttpRequestMessage(HttpMethod.Post, Config.aiServiceURLString + "/vault/enclave")
        {
            Content = new StringContent(JSON.stringify(new Dictionary<string, object?> { ["nonce"] = nonce }, false), Encoding.UTF8, "application/json")
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        request.Headers.CacheControl = new CacheControlHeaderValue { NoStore = true };
        using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        using var response = await Wrapper.sharedClient.SendAsync(request, deadline.Token);
        var body = await response.Content.ReadAsByteArrayAsync(deadline.Token);
        if (response.StatusCode != HttpStatusCode.OK
            || JSON.parse(Encoding.UTF8.GetString(body)) is not Dictionary<string, object?> envelope)
            throw new VaultEnclaveAttestation.Rejected();
        return await VaultEnclaveAttestation.verify(envelope, nonce, imageDigest);
    }
}

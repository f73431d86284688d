/*
 * Drives a live browser task over one HTTPS endpoint. Plain stop, resume and status actions are
 * posted with a bearer token. Control operations are HPKE-sealed to a recipient key from
 * VaultEnclaveService, and their replies come back as an AES-GCM box under a per-request key.
 * BrowserControlTransport turns retriable and authentication statuses into exceptions, and
 * BrowserControlSeal binds both directions to one context built from the user, assistant, request
 * and task ids. Each service instance caches the recipient key and refreshes it after a status
 * probe once it is missing or older than 120. DaltaliaDeleted parses tombstone rows on its own.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

/// Sealing for the browser control channel. Every request is sealed to an
/// attested key; only public routing metadata remains.
public static class BrowserControlSeal
{
  /// Caller identity, assistant, request, and task.
  public static byte[] context(string userId, string assistantId, string requestId, string taskId) =>
    Encoding.UTF8.GetBytes(JSON.stringify(new List<object>
    {
      "daltalia-browser-control-v1", userId, assistantId.ToLowerInvariant(),
      requestId.ToLowerInvariant(), taskId.ToLowerInvariant()
    }, false));

  /// <summary>
  /// Produces the wire form "A.B": the two byte arrays HPKE.seal returns, each Base64-encoded and
  /// joined by a dot. The reply must be opened with the same context bytes, so send builds the
  /// context once and uses it in both directions.
  /// </summary>
  public static string seal(byte[] payload, byte[] publicKey, byte[] context)
  {
    var (key, response) = HPKE.seal(payload, publicKey, context);
    return Convert.ToBase64String(key) + "." + Convert.ToBase64String(response);
  }

  public static byte[] open(byte[] ciphertext, byte[] key, byte[] context)
  {
    // The box is a 12-byte nonce, then the body, then a 16-byte tag, so anything under 28 bytes
    // cannot hold both. Example: a 60-byte box gives nonce bytes 0-11, body bytes 12-43 (32 bytes)
    // and tag bytes 44-59.
    if (ciphertext.Length < 12 + 16) throw new CryptographicException("malformed box");
    var nonce = ciphertext[..12];
    var tag = ciphertext[(ciphertext.Length - 16)..];
    var body = new byte[ciphertext.Length - 12 - 16];
    // The key is the 32-byte responseKey that send generated, so this is AES-256-GCM with context
    // as associated data. A wrong key, an altered box or a different context makes Decrypt throw
    // instead of returning bytes.
    using var gcm = new AesGcm(key, 16);
    gcm.Decrypt(nonce, ciphertext.AsSpan(12, body.Length), tag, body, context);
    return body;
  }
}

/// Connection transport policy for the browser-control edge: timeouts,
/// throttling, and server unavailability read as the connector being
/// unavailable - retriable. Isolated so it can be verified without the
/// connection machinery around it.
public static class BrowserControlTransport
{
  public static int status(HttpResponseMessage response)
  {
    // Statuses 408, 429, 500, 502, 503 and 504 become a retriable resourceUnavailable error, and
    // 401 becomes an authentication error. Every other code, including 410, is returned for the
    // caller to interpret.
    var code = (int)response.StatusCode;
    if (code is 408 or 429 or 500 or 502 or 503 or 504)
      throw new HttpRequestException("resourceUnavailable", null, response.StatusCode);
    if (code == 401) throw new HttpRequestException("userAuthenticationRequired", null, HttpStatusCode.Unauthorized);
    return code;
  }
}

/// Final actions for a live browser task.
public sealed class BrowserControlService
{
  public readonly string taskId;
  public readonly string assistantId;
  /// <summary>
  /// HPKE public key that control payloads are sealed to; it stays null until send first probes the
  /// task and fetches it.
  /// </summary>
  byte[]? recipient;
  /// <summary>
  /// Starts at distantPast so the first send always reverifies; it is set only after recipientKey
  /// succeeds.
  /// </summary>
  Date verifiedAt = Date.distantPast;

  public BrowserControlService(string assistantId, string taskId)
  {
    // Only assistantId is lowercased here; the seal context lowercases the ids on its own.
    this.assistantId = assistantId.ToLowerInvariant();
    this.taskId = taskId;
  }

  /// <summary>
  /// Any status other than 200 throws here, 410 included, whereas resumed and send report 410 as a
  /// stopped browser.
  /// </summary>
  public async Task stop() { if ((await plain("stop")).status != 200) throw new HttpRequestException("badServerResponse"); }

  public async Task<string?> resumed()
  {
    var (status, unsealed) = await plain("resumed");
    // A 410 means the task is gone and is reported as the BROWSER_STOPPED code rather than thrown;
    // a 200 without a code string reads as OK.
    if (status == 410) return "BROWSER_STOPPED";
    if (status != 200) throw new HttpRequestException("badServerResponse");
    return unsealed.@string("code") ?? "OK";
  }

  /// <summary>
  /// A null Firebase ID token becomes the same 401-style authentication error that the transport
  /// raises.
  /// </summary>
  static async Task<string> bearer() => await Firebase.idToken()
    ?? throw new HttpRequestException("userAuthenticationRequired", null, HttpStatusCode.Unauthorized);

  /// The cancellation deadline spans sending, receiving, and content reading.
  static async Task<(int status, byte[] response)> post(Dictionary<string, object?> body, string token, double timeout = 60)
  {
    using var request = new HttpRequestMessage(HttpMethod.Post, Config.aiServiceURLString + "/browser/task")
    { Content = new StringContent(JSON.stringify(body, false), Encoding.UTF8, "application/json") };
    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
    request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
    // One token source covers both SendAsync and the body read, so a slow body counts against the
    // same timeout. status() runs only after the body is read, so retriable statuses surface after
    // the content has arrived.
    using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
    using var response = await Wrapper.sharedClient.SendAsync(request, deadline.Token);
    var content = await response.Content.ReadAsByteArrayAsync(deadline.Token);
    return (BrowserControlTransport.status(response), content);
  }

  async Task<(int status, Dictionary<string, object?> body)> plain(string action)
  {
    var body = new Dictionary<string, object?> { ["action"] = action, ["assistantId"] = assistantId, ["taskId"] = taskId };
    var token = await bearer();
    var (status, response) = await post(body, token);
    // A body that parses to anything other than a JSON object becomes an empty dictionary, so
    // callers see missing fields instead of a cast failure.
    return (status, JSON.parse(Encoding.UTF8.GetString(response)) as Dictionary<string, object?> ?? new());
  }

  public async Task<Dictionary<string, object?>?> send(Dictionary<string, object?> operation)
  {
    // A missing user id fails before any network call, because the id is bound into the seal
    // context.
    var uid = Firebase.userId ?? throw new HttpRequestException("userAuthenticationRequired", null, HttpStatusCode.Unauthorized);
    // Attestation is reverified when it is missing or has gone stale; until
    // then every browser action reuses the verified recipient.
    if (recipient == null || new Date().timeIntervalSince(verifiedAt) > 120)
    {
      // The status probe must answer 200 before the enclave key is fetched. A 410 ends the call
      // with BROWSER_STOPPED, and any other code throws.
      var probe = new Dictionary<string, object?> { ["action"] = "status", ["taskId"] = taskId, ["assistantId"] = assistantId };
      var token = await bearer();
      var probeStatus = (await post(probe, token)).status;
      if (probeStatus == 410) return new() { ["code"] = "BROWSER_STOPPED" };
      if (probeStatus != 200) throw new HttpRequestException("badServerResponse");
      try { recipient = await VaultEnclaveService.recipientKey(); }
      catch (Exception exception)
      {
        // Only the exception type and HResult are logged; the exception is then rethrown
        // unchanged.
        Log.print($"[BrowserControl] Browser attestation failed: {exception.GetType().Name} {exception.HResult}");
        throw;
      }
      verifiedAt = new();
    }
    // Each call gets a fresh request id and a fresh 32-byte response key. The id goes into both
    // the context and the plain envelope; the key travels inside the sealed payload and later
    // opens the reply.
    var requestID = StringAcheron.uuid();
    var context = BrowserControlSeal.context(uid, assistantId, requestID, taskId);
    var key = RandomNumberGenerator.GetBytes(32);
    // Copies the caller's operation and adds a timestamp (timeIntervalSince1970 times 1000) and
    // the response key, so the caller's dictionary is not modified.
    var sealed_ = new Dictionary<string, object?>(operation)
    {
      ["timestamp"] = new Date().timeIntervalSince1970 * 1000,
      ["responseKey"] = Convert.ToBase64String(key)
    };
    var encrypted = BrowserControlSeal.seal(Encoding.UTF8.GetBytes(JSON.stringify(sealed_, false)), recipient, context);
    var request = new Dictionary<string, object?> { ["action"] = "control", ["taskId"] = taskId, ["assistantId"] = assistantId,
                                                    ["requestId"] = requestID, ["encrypted"] = encrypted };
    var tokenControl = await bearer();
    // Control requests use a 25-second timeout instead of the default 60.
    var (status, responseData) = await post(request, tokenControl, 25);
    if (status == 410) return new() { ["code"] = "BROWSER_STOPPED" };
    // A reply is accepted only when the status is 200, the body is under 2,500,000 bytes, it
    // parses to an object and it carries an encrypted string. Every other outcome except 410 falls
    // through to cannotDecodeContentData. The encrypted string is the Base64 AES-GCM box, opened
    // with this call's key and context.
    if (status == 200 && responseData.Length < 2_500_000
        && JSON.parse(Encoding.UTF8.GetString(responseData)) is Dictionary<string, object?> response
        && response.@string("encrypted") is { } sealedReply)
      if (JSON.parse(Encoding.UTF8.GetString(BrowserControlSeal.open(Convert.FromBase64String(sealedReply), key, context))) is not Dictionary<string, object?> unsealed)
        throw new HttpRequestException("cannotDecodeContentData");
      else
      {
        // Non-OK codes are logged but still returned, so the caller decides what to do with them.
        if (unsealed.@string("code") is { } replyCode and not "OK") Log.print("[BrowserControl] Browser control outcome=" + replyCode);
        return unsealed;
      }
    throw new HttpRequestException("cannotDecodeContentData");
  }
}

/// A tombstone for a row that left the account's sync data.
public sealed class DaltaliaDeleted
{
  public readonly string table_name, record_id;
  public readonly Date updated_at;
  DaltaliaDeleted(string table_name, string record_id, Date updated_at)
  { this.table_name = table_name; this.record_id = record_id; this.updated_at = updated_at; }

  /// <summary>
  /// Example: a row with object_type "notes" and record_id "r1" gives table notes and id r1. Its
  /// date is created_at, else updated_at, else a newly constructed Date.
  /// </summary>
  public static DaltaliaDeleted? fromRow(Dictionary<string, object?> atts)
  {
    // Accept both the canonical column and the table's local key name so a
    // row is never dropped for its spelling rather than its substance. A
    // tombstone without an id, however, names nothing and is not one.
    var table = atts.@string("object_type") ?? atts.@string("table_name");
    if (table is null) return null;
    var id = atts.@string("object_id") ?? atts.@string("record_id");
    if (id is null) return null;
    return new(table, id, atts.date("created_at") ?? atts.date("updated_at") ?? new());
  }
}

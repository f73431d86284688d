using Acheron;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace IxvoTia;

/// <summary>
/// Client for the device row endpoints (device/user/…, device/message/…, device/assistant/… and
/// the rest). They live on the account service beside syncData. Every call is an authenticated
/// POST whose JSON body is the params; the answer is whatever JSON the row endpoint returns: a
/// list of rows, one row, a number or an empty object.
/// </summary>
public sealed class DataWrapper : FirebaseWrapper
{
    public DataWrapper() : base(Config.accountServiceURLString) {}

    /// <summary>
    /// Returns the parsed answer: List&lt;object&gt; for rows, Dictionary&lt;string, object&gt; for one
    /// row or an object, long or double for a number, and null for an empty body. A refused or
    /// failed request throws RequestFailed whose description is the server's error text (for
    /// example access_locked, usage_exhausted or already_selected).
    /// </summary>
    public async Task<object> rows(string path, Dictionary<string, object?>? @params = null)
    {
        byte[] bytes;
        try
        {
            bytes = await data(path, Wrapper.Method.post, @params ?? new Dictionary<string, object?>(), true, 30).ConfigureAwait(false);
        }
        catch (Exception error)
        {
            throw new RequestFailed(error.Message);
        }
        // An empty body is an answer without a value, not a failure.
        if (bytes.Length == 0) return null;
        var text = Encoding.UTF8.GetString(bytes);
        // The parser answers null both for JSON null and for text that is not JSON; only the
        // latter is a failure.
        var value = JSON.parse(text);
        if (value is null && text.Trim() != "null")
            throw new RequestFailed($"{path}: invalid JSON");
        return value;
    }

    /// <summary>
    /// A row request the server refused or that never got an answer.
    /// </summary>
    public sealed class RequestFailed : Exception
    {
        public readonly string description;

        public RequestFailed(string description) : base(description)
        {
            this.description = description;
        }
    }
}

/*
 * Holds an agent's outcome as a status string plus an optional string map sent as the response;
 * denied and failed put their reason under "error".
 */
using System.Collections.Generic;

namespace IxvoTia
{
    public sealed class TodoResult
    {
        public readonly string status;
        public readonly Dictionary<string, string>? response;

        public TodoResult(string status, Dictionary<string, string>? response)
        {
            this.status = status;
            this.response = response;
        }

        public static TodoResult completed(Dictionary<string, string>? response = null)
            => new("completed", response);

        public static TodoResult denied(string reason)
            => new("denied", new Dictionary<string, string>() { ["error"] = reason });

        public static TodoResult failed(string reason)
            => new("failed", new Dictionary<string, string>() { ["error"] = reason });

        public static readonly TodoResult unclaimed = new("pending", null);
    }
}

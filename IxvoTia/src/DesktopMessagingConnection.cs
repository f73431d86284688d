/*
 * Holds one saved messaging link (id, provider, generation, account and session) and converts
 * lists of these to and from a JSON array of objects. encode writes all five keys for each entry.
 * decode reads them back but keeps only whatsapp entries that carry an id, a generation and a
 * provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Acheron;

namespace IxvoTia;

internal sealed class DesktopMessagingConnection
{
    public readonly string id;
    public readonly string provider;
    public string generation;
    public readonly string accountId;
    public readonly string sessionId;

    public DesktopMessagingConnection(string id, string provider, string generation, string accountId, string sessionId)
    {
        this.id = id;
        this.provider = provider;
        this.generation = generation;
        this.accountId = accountId;
        this.sessionId = sessionId;
    }

    public static string encode(List<DesktopMessagingConnection> connections)
    {
        // Each connection becomes a string-keyed dictionary so the serializer sees plain objects,
        // and list order is kept.
        return StringAcheron.toJSON<object>(
            connections.Select(connection => (object)new Dictionary<string, object>
            {
                ["id"] = connection.id,
                ["provider"] = connection.provider,
                ["generation"] = connection.generation,
                ["accountId"] = connection.accountId,
                ["sessionId"] = connection.sessionId
            }).ToList(),
            false
        );
    }

    public static List<DesktopMessagingConnection> decode(string text)
    {
        // A parsed value that is not a list counts as an empty list, and the OfType filter below
        // skips any element that is not an object.
        var list = JSON.parse(text) as List<object> ?? new List<object>();
        return list.OfType<Dictionary<string, object>>()
            .Where(json => AttributesAcheron.@string(json, "provider") == "whatsapp")
            .Select(json =>
            {
                var id = AttributesAcheron.@string(json, "id");
                var generation = AttributesAcheron.@string(json, "generation");
                var provider = AttributesAcheron.@string(json, "provider");
                // An entry missing any of these three becomes null, and the OfType filter below
                // removes it. accountId and sessionId are not required. For example,
                // {"id":"a","provider":"whatsapp","generation":"1"} gives one connection with no
                // account or session, while an entry whose provider is "telegram" is dropped by
                // the Where filter before this check.
                if (id == null || generation == null || provider == null)
                {
                    return null;
                }
                return new DesktopMessagingConnection(
                    id,
                    provider,
                    generation,
                    AttributesAcheron.@string(json, "accountId"),
                    AttributesAcheron.@string(json, "sessionId")
                );
            })
            .OfType<DesktopMessagingConnection>()
            .ToList();
    }
}

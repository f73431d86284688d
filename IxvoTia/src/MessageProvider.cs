/*
 * Holds one optional conference identifier for a message and converts it to and from a dictionary,
 * writing it under the camelCase key.
 */
using System.Collections.Generic;
namespace IxvoTia;
/// <summary>
/// Supplies store-level message provenance details.
/// </summary>
public sealed record MessageProvider
{
    public string? conferenceId { get; set; }
    public Dictionary<string, object> toJSON ()
    {
        Dictionary<string, object> atts;
        atts = new Dictionary<string, object>();
        // If the identifier is unset, toJSON returns an empty dictionary.
        if (conferenceId is not null)
            atts["conferenceId"] = this.conferenceId;
        return atts;
    }
    public static MessageProvider fromJSON (Dictionary<string, object> atts)
    {
        MessageProvider provider;
        provider = new MessageProvider();
        // Passes both conferenceId and the snake_case spelling conference_id to Structs.field.
        provider.conferenceId = Structs.str(Structs.field(atts, "conferenceId", "conference_id"));
        return provider;
    }
}

using System.Collections.Generic;
namespace IxvoTia;
/// <summary>
/// Holds the variable attributes for a 'tool' call to execute in a message.
/// </summary>
public sealed record MessageTools
{
    /// <summary>
    /// Carries no attributes yet, so it always serializes to an empty map. A body with tools set
    /// still writes a "tools" key, holding that empty map.
    /// </summary>
    public Dictionary<string, object> toJSON ()
    {
        Dictionary<string, object> atts;
        atts = new Dictionary<string, object>();
        return atts;
    }
    /// <summary>
    /// Any keys in the input map are ignored, so every result is an equal empty record.
    /// </summary>
    public static MessageTools fromJSON (Dictionary<string, object> atts)
    {
        MessageTools tools;
        tools = new MessageTools();
        return tools;
    }
}

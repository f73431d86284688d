using System.Collections.Generic;
using System.Linq;
namespace IxvoTia;
/// <summary>
/// Describes a compact, action-oriented card embedded in an assistant message.
/// </summary>
public sealed record MessageCard
{
    /// <summary>
    /// The stable identifier for the card.
    /// </summary>
    public string? id { get; set; }
    
    /// <summary>
    /// The semantic style for the card.
    /// </summary>
    public string? kind { get; set; }
    
    /// <summary>
    /// The card title.
    /// </summary>
    public string? title { get; set; }
    
    /// <summary>
    /// The card subtitle or secondary line.
    /// </summary>
    public string? subtitle { get; set; }
    
    /// <summary>
    /// The card body or detail text.
    /// </summary>
    public string? detail { get; set; }
    
    /// <summary>
    /// The image locator for the card.
    /// </summary>
    public string? imageUrl { get; set; }
    
    /// <summary>
    /// The emoji or short icon token for the card.
    /// </summary>
    public string? icon { get; set; }
    
    /// <summary>
    /// The supporting metadata fields shown in the card.
    /// </summary>
    public List<MessageCardField>? fields { get; set; }
    
    /// <summary>
    /// The action buttons attached to the card.
    /// </summary>
    public List<MessageCardAction>? actions { get; set; }
    /// <summary>
    /// Builds the card map with camel-case keys, leaving out every attribute that is null. An empty
    /// list is still written as an empty list, keeping it apart from an absent one.
    /// </summary>
    public Dictionary<string, object> toJSON ()
    {
        Dictionary<string, object> atts;
        atts = new Dictionary<string, object>();
        if (id is not null)
            atts["id"] = this.id;
        if (kind is not null)
            atts["kind"] = this.kind;
        if (title is not null)
            atts["title"] = this.title;
        if (subtitle is not null)
            atts["subtitle"] = this.subtitle;
        if (detail is not null)
            atts["detail"] = this.detail;
        if (imageUrl is not null)
            atts["imageUrl"] = this.imageUrl;
        if (icon is not null)
            atts["icon"] = this.icon;
        // Each field and action is turned into its own map, so the card's map holds nested maps
        // rather than the records themselves.
        if (fields is not null)
            atts["fields"] = this.fields.Select(value => value.toJSON()).ToList<object>();
        if (actions is not null)
            atts["actions"] = this.actions.Select(value => value.toJSON()).ToList<object>();
        return atts;
    }
    /// <summary>
    /// Rebuilds a card from a map. Only imageUrl also accepts a snake-case key, "image_url"; every
    /// other key is read in camel case only.
    /// </summary>
    public static MessageCard fromJSON (Dictionary<string, object> atts)
    {
        MessageCard card;
        card = new MessageCard();
        card.id = Structs.str(Structs.field(atts, "id", null));
        card.kind = Structs.str(Structs.field(atts, "kind", null));
        card.title = Structs.str(Structs.field(atts, "title", null));
        card.subtitle = Structs.str(Structs.field(atts, "subtitle", null));
        card.detail = Structs.str(Structs.field(atts, "detail", null));
        card.imageUrl = Structs.str(Structs.field(atts, "imageUrl", "image_url"));
        card.icon = Structs.str(Structs.field(atts, "icon", null));
        // Each list element is passed through Structs.body before its fromJSON runs, so list
        // entries are converted the same way as a single nested record.
        card.fields = Structs.list<MessageCardField>(Structs.field(atts, "fields", null), value => Structs.body<MessageCardField>(value, MessageCardField.fromJSON));
        card.actions = Structs.list<MessageCardAction>(Structs.field(atts, "actions", null), value => Structs.body<MessageCardAction>(value, MessageCardAction.fromJSON));
        return card;
    }
}

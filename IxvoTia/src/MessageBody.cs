/*
 * Carries the optional attributes of a message and converts them to and from a string-keyed
 * dictionary. toJSON writes a key only for a property that is set, and hands each nested record to
 * its own toJSON. fromJSON reads every property back through the Structs helpers, passing nested
 * dictionaries to each record's fromJSON. Keys are written in camelCase, and several reads also
 * name a snake_case spelling.
 */
using System.Collections.Generic;
namespace IxvoTia;
/// <summary>
/// Holds the variable attributes for a message.
/// </summary>
public sealed record MessageBody
{
    /// <summary>
    /// The 'tool' call to execute.
    /// </summary>
    public MessageTools? tools { get; set; }
    
    /// <summary>
    /// The list of image filenames.
    /// </summary>
    public List<string>? images { get; set; }
    
    /// <summary>
    /// The list of attachment filenames.
    /// </summary>
    public List<string>? attachments { get; set; }
    
    /// <summary>
    /// The list of download URLs for source documents.
    /// </summary>
    public List<string>? sources { get; set; }
    /// <summary>
    /// These undocumented properties follow the same pattern as the ones above: null means absent,
    /// and toJSON leaves out the key for it.
    /// </summary>
    public List<string>? reasoning { get; set; }
    public string? responseId { get; set; }
    /// <summary>
    /// isShareable and creditsConsumed are nullable value types, so an unset value can be told
    /// apart from false or 0.0. Because toJSON tests HasValue, false and 0.0 are still written.
    /// </summary>
    public bool? isShareable { get; set; }
    public double? creditsConsumed { get; set; }
    public MessageProvider? provider { get; set; }
    public string? rating { get; set; }
    public MessageCard? card { get; set; }
    public MessageInteraction? interaction { get; set; }
    
    /// <summary>
    /// Store abstraction message metadata.
    /// </summary>
    public MessageFleet? fleet { get; set; }
    
    /// <summary>
    /// The attribute to mark this text message in a sequence of messages as the first.
    /// </summary>
    public bool? firstText { get; set; }
    
    /// <summary>
    /// The message's connector origin attributes, if assigned.
    /// </summary>
    public ConnectorMessageProvenance? connectorProvenance { get; set; }
    public MessageExchange? exchange { get; set; }
    public MessageExternal? external { get; set; }
    public MessageOrigin? origin { get; set; }
    /// <summary>
    /// Builds a new dictionary on each call. A null property is left out rather than written as a
    /// null entry, so a body with nothing set yields an empty dictionary.
    /// </summary>
    public Dictionary<string, object> toJSON ()
    {
        Dictionary<string, object> atts;
        atts = new Dictionary<string, object>();
        // Each nested record is replaced by the dictionary its own toJSON returns, so the entries
        // here are dictionaries, string lists, strings, booleans and doubles.
        if (this.tools is not null)
            atts["tools"] = this.tools.toJSON();
        // The list object itself is stored, not a copy, so later edits to images show up in a
        // dictionary already returned. An empty list is still written.
        if (images is not null)
            atts["images"] = this.images;
        if (attachments is not null)
            atts["attachments"] = this.attachments;
        if (sources is not null)
            atts["sources"] = this.sources;
        if (reasoning is not null)
            atts["reasoning"] = this.reasoning;
        if (responseId is not null)
            atts["responseId"] = this.responseId;
        // Because HasValue was checked, the boxed value is a bool and never null.
        if (isShareable.HasValue)
            atts["isShareable"] = this.isShareable;
        if (creditsConsumed.HasValue)
            atts["creditsConsumed"] = this.creditsConsumed;
        if (this.provider is not null)
            atts["provider"] = this.provider.toJSON();
        if (rating is not null)
            atts["rating"] = this.rating;
        if (this.card is not null)
            atts["card"] = this.card.toJSON();
        if (this.interaction is not null)
            atts["interaction"] = this.interaction.toJSON();
        if (this.fleet is not null)
            atts["fleet"] = this.fleet.toJSON();
        if (firstText.HasValue)
            atts["firstText"] = this.firstText;
        if (this.connectorProvenance is not null)
            atts["connectorProvenance"] = this.connectorProvenance.toJSON();
        if (this.exchange is not null)
            atts["exchange"] = this.exchange.toJSON();
        if (this.external is not null)
            atts["external"] = this.external.toJSON();
        if (this.origin is not null)
            atts["origin"] = this.origin.toJSON();
        return atts;
    }
    /// <summary>
    /// Reads each property with Structs.field, passing the camelCase key that toJSON writes. For
    /// multiword names such as responseId or firstText, it also passes a snake_case spelling as the
    /// second argument; single-word names such as rating pass null there.
    /// </summary>
    public static MessageBody fromJSON (Dictionary<string, object> atts)
    {
        MessageBody body;
        body = new MessageBody();
        // Structs.body receives the nested record's fromJSON as a delegate, so each nested record
        // decodes its own attributes.
        body.tools = Structs.body<MessageTools>(Structs.field(atts, "tools", null), MessageTools.fromJSON);
        // Structs.str is passed as the converter applied to the list's elements.
        body.images = Structs.list<string>(Structs.field(atts, "images", null), Structs.str);
        body.attachments = Structs.list<string>(Structs.field(atts, "attachments", null), Structs.str);
        body.sources = Structs.list<string>(Structs.field(atts, "sources", null), Structs.str);
        body.reasoning = Structs.list<string>(Structs.field(atts, "reasoning", null), Structs.str);
        body.responseId = Structs.str(Structs.field(atts, "responseId", "response_id"));
        body.isShareable = Structs.@boolean(Structs.field(atts, "isShareable", "is_shareable"));
        body.creditsConsumed = Structs.number(Structs.field(atts, "creditsConsumed", "credits_consumed"));
        body.provider = Structs.body<MessageProvider>(Structs.field(atts, "provider", null), MessageProvider.fromJSON);
        body.rating = Structs.str(Structs.field(atts, "rating", null));
        body.card = Structs.body<MessageCard>(Structs.field(atts, "card", null), MessageCard.fromJSON);
        body.interaction = Structs.body<MessageInteraction>(Structs.field(atts, "interaction", null), MessageInteraction.fromJSON);
        body.fleet = Structs.body<MessageFleet>(Structs.field(atts, "fleet", null), MessageFleet.fromJSON);
        body.firstText = Structs.@boolean(Structs.field(atts, "firstText", "first_text"));
        body.connectorProvenance = Structs.body<ConnectorMessageProvenance>(Structs.field(atts, "connectorProvenance", "connector_provenance"), ConnectorMessageProvenance.fromJSON);
        body.exchange = Structs.body<MessageExchange>(Structs.field(atts, "exchange", null), MessageExchange.fromJSON);
        body.external = Structs.body<MessageExternal>(Structs.field(atts, "external", null), MessageExternal.fromJSON);
        body.origin = Structs.body<MessageOrigin>(Structs.field(atts, "origin", null), MessageOrigin.fromJSON);
        return body;
    }
}

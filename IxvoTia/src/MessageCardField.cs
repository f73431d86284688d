/*
 * Maps message card fields, card actions, interactions, fleet counters, connector provenance and
 * exchanges between typed records and string-keyed dictionaries of plain values. Each toJSON
 * writes only the properties that are non-null, under camelCase keys, and turns nested records
 * into dictionaries by calling their own toJSON. Each fromJSON builds a record from a dictionary
 * through the Structs helpers. For multi-word names it passes a camelCase key plus a snake_case
 * spelling, and it hands nested values to the matching type's fromJSON. The records share no
 * state, so the two directions can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia;

public sealed record MessageCardField {
    public string label { get; set; }
    
    public string value { get; set; }
    
    // Object mapping methods
    
    public Dictionary<string, object> toJSON() {
        var atts = new Dictionary<string, object>();
        // A null property is left out rather than written as a null entry, so a record with no
        // properties set gives an empty dictionary.
        if (label != null) atts["label"] = label;
        if (value != null) atts["value"] = value;
        return atts;
    }
    
    /// <summary>
    /// Only the camelCase keys are passed here, since label and value have no snake_case form.
    /// </summary>
    public static MessageCardField fromJSON(Dictionary<string, object> atts) {
        return new MessageCardField {
            label = Structs.str(Structs.field(atts, "label")),
            value = Structs.str(Structs.field(atts, "value"))
        };
    }
}

public sealed record MessageCardAction {
    public string id { get; set; }
    
    public string label { get; set; }
    
    public string responseText { get; set; }
    
    public string style { get; set; }
    
    public string url { get; set; }
    
    public string intent { get; set; }
    
    // Object mapping methods
    
    public Dictionary<string, object> toJSON() {
        var atts = new Dictionary<string, object>();
        if (id != null) atts["id"] = id;
        if (label != null) atts["label"] = label;
        if (responseText != null) atts["responseText"] = responseText;
        if (style != null) atts["style"] = style;
        if (url != null) atts["url"] = url;
        if (intent != null) atts["intent"] = intent;
        return atts;
    }
    
    /// <summary>
    /// responseText is the only property of this record that is also offered under a snake_case
    /// key, response_text, next to the camelCase key that toJSON writes.
    /// </summary>
    public static MessageCardAction fromJSON(Dictionary<string, object> atts) {
        return new MessageCardAction {
            id = Structs.str(Structs.field(atts, "id")),
            label = Structs.str(Structs.field(atts, "label")),
            responseText = Structs.str(Structs.field(atts, "responseText", "response_text")),
            style = Structs.str(Structs.field(atts, "style")),
            url = Structs.str(Structs.field(atts, "url")),
            intent = Structs.str(Structs.field(atts, "intent"))
        };
    }
}

public sealed record MessageInteraction {
    public string cardId { get; set; }
    
    public string actionId { get; set; }
    
    /// <summary>
    /// Nullable, so an interaction that never set hidden can be told apart from one that set it to
    /// false.
    /// </summary>
    public bool? hidden { get; set; }
    
    public List<ConnectorSettingChange> connectorChanges { get; set; }
    
    // Object mapping methods
    
    public Dictionary<string, object> toJSON() {
        var atts = new Dictionary<string, object>();
        if (cardId != null) atts["cardId"] = cardId;
        if (actionId != null) atts["actionId"] = actionId;
        // A non-null bool? is boxed as a plain bool, so the dictionary holds true or false rather
        // than a nullable wrapper.
        if (hidden != null) atts["hidden"] = hidden;
        // Each element is converted by its own toJSON into a new list of dictionaries, so every
        // element must be non-null.
        if (connectorChanges != null) atts["connectorChanges"] = connectorChanges.Select(value => value.toJSON()).ToList();
        return atts;
    }
    
    /// <summary>
    /// connectorChanges is rebuilt element by element, with each value passed through Structs.body
    /// and ConnectorSettingChange.fromJSON, mirroring the per-element toJSON in the other
    /// direction.
    /// </summary>
    public static MessageInteraction fromJSON(Dictionary<string, object> atts) {
        return new MessageInteraction {
            cardId = Structs.str(Structs.field(atts, "cardId", "card_id")),
            actionId = Structs.str(Structs.field(atts, "actionId", "action_id")),
            hidden = Structs.boolean(Structs.field(atts, "hidden")),
            connectorChanges = Structs.list<ConnectorSettingChange>(Structs.field(atts, "connectorChanges", "connector_changes"), value => Structs.body<ConnectorSettingChange>(value, ConnectorSettingChange.fromJSON))
        };
    }
}

public sealed record MessageFleet {
    /// <summary>
    /// workers and done are nullable ints, so a missing count stays null instead of reading as
    /// zero.
    /// </summary>
    public int? workers { get; set; }
    
    public int? done { get; set; }
    
    public string label { get; set; }
    
    // Object mapping methods
    
    public Dictionary<string, object> toJSON() {
        var atts = new Dictionary<string, object>();
        if (workers != null) atts["workers"] = workers;
        if (done != null) atts["done"] = done;
        if (label != null) atts["label"] = label;
        return atts;
    }
    
    public static MessageFleet fromJSON(Dictionary<string, object> atts) {
        return new MessageFleet {
            workers = Structs.integer(Structs.field(atts, "workers")),
            done = Structs.integer(Structs.field(atts, "done")),
            label = Structs.str(Structs.field(atts, "label"))
        };
    }
}

public sealed record ConnectorMessageProvenance {
    /// <summary>
    /// Record equality compares this list by reference, so two provenances with equal ids in
    /// different lists are not equal.
    /// </summary>
    public List<string> connectorIds { get; set; }
    
    // Object mapping methods
    
    public Dictionary<string, object> toJSON() {
        var atts = new Dictionary<string, object>();
        // The list itself goes into the dictionary, not a copy, so later edits to connectorIds
        // show through in the returned dictionary.
        if (connectorIds != null) atts["connectorIds"] = connectorIds;
        return atts;
    }
    
    public static ConnectorMessageProvenance fromJSON(Dictionary<string, object> atts) {
        return new ConnectorMessageProvenance {
            connectorIds = Structs.list<string>(Structs.field(atts, "connectorIds", "connector_ids"), Structs.str)
        };
    }
}

public sealed record MessageExchange {
    public string id { get; set; }
    
    public string fromAssistantId { get; set; }
    
    public string fromName { get; set; }
    
    public MitraExchange daltalia { get; set; }
    
    // Object mapping methods
    
    public Dictionary<string, object> toJSON() {
        var atts = new Dictionary<string, object>();
        if (id != null) atts["id"] = id;
        if (fromAssistantId != null) atts["fromAssistantId"] = fromAssistantId;
        if (fromName != null) atts["fromName"] = fromName;
        // The nested exchange becomes a dictionary of its own, and fromJSON turns it back through
        // Structs.body with MitraExchange.fromJSON.
        if (daltalia != null) atts["daltalia"] = daltalia.toJSON();
        return atts;
    }
    
    public static MessageExchange fromJSON(Dictionary<string, object> atts) {
        return new MessageExchange {
            id = Structs.str(Structs.field(atts, "id")),
            fromAssistantId = Structs.str(Structs.field(atts, "fromAssistantId", "from_assistant_id")),
            fromName = Structs.str(Structs.field(atts, "fromName", "from_name")),
            daltalia = Structs.body<MitraExchange>(Structs.field(atts, "daltalia"), MitraExchange.fromJSON)
        };
    }
}

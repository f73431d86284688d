/*
 * Holds one contact address as six optional strings and converts it to and from a string-keyed
 * dictionary; toJSON writes a key only for each property that is set, so nulls stay absent rather
 * than appearing as null values.
 */
using System.Collections.Generic;

using Acheron;

namespace IxvoTia;


public sealed record ContactAddress {

	public Dictionary<string, object?> toJSON() {
		var atts = new Dictionary<string, object?>();
		if (kind != null) atts["kind"] = kind;
		if (value != null) atts["value"] = value;
		if (connectorId != null) atts["connectorId"] = connectorId;
		if (label != null) atts["label"] = label;
		if (learnedAt != null) atts["learnedAt"] = learnedAt;
		if (learnedBy != null) atts["learnedBy"] = learnedBy;
		return atts;
	}

	/// <summary>
	/// Multi-word names are looked up with both the camelCase key and a snake_case form, while
	/// toJSON only ever emits the camelCase one.
	/// </summary>
	public static ContactAddress fromJSON(Dictionary<string, object?> atts) => new() {
		kind        = Structs.str(Structs.field(atts, "kind")),
		value       = Structs.str(Structs.field(atts, "value")),
		connectorId = Structs.str(Structs.field(atts, "connectorId", "connector_id")),
		label       = Structs.str(Structs.field(atts, "label")),
		learnedAt   = Structs.str(Structs.field(atts, "learnedAt", "learned_at")),
		learnedBy   = Structs.str(Structs.field(atts, "learnedBy", "learned_by"))
	};

	// String scalars.
	public string? kind        { get; set; }
	public string? value       { get; set; }
	public string? connectorId { get; set; }
	public string? label       { get; set; }
	public string? learnedAt   { get; set; }
	public string? learnedBy   { get; set; }

}

/*
 * Pairs a phone number string with an optional label and converts both to and from a dictionary,
 * omitting either key when its value is null.
 */
using System.Collections.Generic;

using Acheron;

namespace IxvoTia;


public sealed record PhoneNo {

	public Dictionary<string, object?> toJSON() {
		var atts = new Dictionary<string, object?>();
		if (no != null) atts["no"] = no;
		if (label != null) atts["label"] = label;
		return atts;
	}

	public static PhoneNo fromJSON(Dictionary<string, object?> atts) => new() {
		no    = Structs.str(Structs.field(atts, "no")),
		label = Structs.str(Structs.field(atts, "label"))
	};

	// String scalars.
	public string? no    { get; set; }
	public string? label { get; set; }

}

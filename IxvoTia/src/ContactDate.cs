/*
 * Represents a possibly partial date with an optional label, each part written to the dictionary
 * only when it is set.
 */
using System.Collections.Generic;

using Acheron;

namespace IxvoTia;


public sealed record ContactDate {

	public Dictionary<string, object?> toJSON() {
		var atts = new Dictionary<string, object?>();
		if (label != null) atts["label"] = label;
		// For example, month 3 and day 14 with no year give {"month": 3, "day": 14}, leaving the
		// year key out entirely.
		if (year != null) atts["year"] = year;
		if (month != null) atts["month"] = month;
		if (day != null) atts["day"] = day;
		return atts;
	}

	public static ContactDate fromJSON(Dictionary<string, object?> atts) => new() {
		label = Structs.str(Structs.field(atts, "label")),
		year  = Structs.integer(Structs.field(atts, "year")),
		month = Structs.integer(Structs.field(atts, "month")),
		day   = Structs.integer(Structs.field(atts, "day"))
	};

	// String scalars.
	public string? label { get; set; }

	// Integer scalars.
	public int? year { get; set; }
	public int? month { get; set; }
	public int? day { get; set; }

}

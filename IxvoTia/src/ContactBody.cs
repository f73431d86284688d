/*
 * Aggregates everything stored about a contact beyond its basic fields, including nested record
 * types, and maps it to and from a dictionary. toJSON walks each property, calling the nested
 * records' own toJSON and turning lists of records into lists of dictionaries. fromJSON mirrors
 * this by handing each raw value to Structs.body or Structs.list with the matching fromJSON. Null
 * properties produce no key.
 */
using System.Collections.Generic;
using System.Linq;

using Acheron;

namespace IxvoTia;


/// <summary>
/// Record equality compares the List properties by reference, so two bodies whose lists have equal
/// contents but are separate list instances are not equal.
/// </summary>
public sealed record ContactBody {

	public Dictionary<string, object?> toJSON() {
		var atts = new Dictionary<string, object?>();
		// The cast to object? makes the result a List<object?> of dictionaries; an empty memory
		// list is still written as an empty list, since only null is skipped.
		if (memory != null) atts["memory"] = memory.Select(value => (object?)value.toJSON()).ToList();
		if (pronunciation != null) atts["pronunciation"] = pronunciation;
		if (introduction != null) atts["introduction"] = introduction.toJSON();
		if (diary != null) atts["diary"] = diary.toJSON();
		if (alternatePhoneNos != null) atts["alternatePhoneNos"] = alternatePhoneNos.Select(value => (object?)value.toJSON()).ToList();
		if (inboundRoads != null) atts["inboundRoads"] = inboundRoads.Select(value => (object?)value.toJSON()).ToList();
		// emails holds plain strings, so the record's own list object is placed in the dictionary
		// rather than a rebuilt one.
		if (emails != null) atts["emails"] = emails;
		if (addresses != null) atts["addresses"] = addresses.Select(value => (object?)value.toJSON()).ToList();
		if (card != null) atts["card"] = card.toJSON();
		if (devicePhoto != null) atts["devicePhoto"] = devicePhoto;
		return atts;
	}

	public static ContactBody fromJSON(Dictionary<string, object?> atts) => new() {
		memory             = Structs.list(Structs.field(atts, "memory"), value => Structs.body(value, MemoryStruct.fromJSON)),
		pronunciation      = Structs.str(Structs.field(atts, "pronunciation")),
		introduction       = Structs.body(Structs.field(atts, "introduction"), IntroductionPreferenceStruct.fromJSON),
		diary              = Structs.body(Structs.field(atts, "diary"), DiaryStruct.fromJSON),
		alternatePhoneNos  = Structs.list(Structs.field(atts, "alternatePhoneNos", "alternate_phone_nos"), value => Structs.body(value, PhoneNo.fromJSON)),
		inboundRoads       = Structs.list(Structs.field(atts, "inboundRoads", "inbound_roads"), value => Structs.body(value, InboundRoadStruct.fromJSON)),
		emails             = Structs.list(Structs.field(atts, "emails"), Structs.str),
		addresses          = Structs.list(Structs.field(atts, "addresses"), value => Structs.body(value, ContactAddress.fromJSON)),
		card               = Structs.body(Structs.field(atts, "card"), ContactCard.fromJSON),
		devicePhoto        = Structs.str(Structs.field(atts, "devicePhoto", "device_photo"))
	};

	public List<MemoryStruct>? memory { get; set; }

	// Plain strings.
	public string? pronunciation { get; set; }

	// Body-record scalars.
	public IntroductionPreferenceStruct? introduction { get; set; }
	public DiaryStruct? diary { get; set; }

	// Lists.
	public List<PhoneNo>? alternatePhoneNos { get; set; }
	public List<InboundRoadStruct>? inboundRoads { get; set; }
	public List<string>? emails { get; set; }
	public List<ContactAddress>? addresses { get; set; }

	public ContactCard? card { get; set; }
	public string? devicePhoto { get; set; }

}

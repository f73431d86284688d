/*
 * Carries one setting change on a connector as five strings and converts it to and from a JSON
 * attribute dictionary. toJSON writes camelCase keys, and fromJSON accepts those keys and also the
 * snake_case spellings listed in the attribute notes below. Output from toJSON therefore reads
 * back under the same keys.
 */
namespace IxvoTia;
#pragma warning disable CS8981
#pragma warning disable CS8625
#pragma warning disable CS8604





/*
	atts
	===
	vars
	---
	(string)connectorId/mandatory: connector_id
	(string)accountLabel/mandatory: account_label
	(string)setting/mandatory
	(string)from/mandatory
	(string)to/mandatory
	vars
*/


public sealed record ConnectorSettingChange {
	public string connectorId { get; set; }
	public string accountLabel { get; set; }
	public string setting { get; set; }
	public string from { get; set; }
	public string to { get; set; }

	public System.Collections.Generic.Dictionary<string,object> toJSON()
	{
		var atts = new System.Collections.Generic.Dictionary<string,object>();
		// A null property is left out rather than stored as null, so a record whose properties are
		// all null gives an empty dictionary.
		if (this.connectorId != null) atts["connectorId"] = this.connectorId;
		if (this.accountLabel != null) atts["accountLabel"] = this.accountLabel;
		if (this.setting != null) atts["setting"] = this.setting;
		if (this.from != null) atts["from"] = this.from;
		if (this.to != null) atts["to"] = this.to;
		return atts;
	}

	public static ConnectorSettingChange fromJSON(System.Collections.Generic.Dictionary<string,object> atts)
	{
		return new ConnectorSettingChange()
		{
			connectorId = Structs.str(Structs.field(atts,"connectorId","connector_id")),
			accountLabel = Structs.str(Structs.field(atts,"accountLabel","account_label")),
			setting = Structs.str(Structs.field(atts,"setting")),
			from = Structs.str(Structs.field(atts,"from")),
			to = Structs.str(Structs.field(atts,"to"))
		};
	}

}

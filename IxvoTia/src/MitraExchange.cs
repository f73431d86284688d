/*
 * Holds fourteen string fields that describe a message with its peer, status and translation
 * details, and converts them to and from a JSON attribute dictionary. toJSON writes only the
 * fields that are not null, under camelCase keys. fromJSON reads each field through Structs.field
 * and Structs.str. For multi-word names it also passes a snake_case alias, so both camelCase and
 * snake_case input are accepted.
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
	(string)direction/mandatory
	(string)speaker/mandatory
	(string)text/mandatory
	(string)status/mandatory
	(string)peerName/mandatory: peer_name
	(string)peerPhoneNo/mandatory: peer_phone_no
	(string)peerContactId/mandatory: peer_contact_id
	(string)peerAssistantName/mandatory: peer_assistant_name
	(string)peerAssistantAvatar/mandatory: peer_assistant_avatar
	(string)reason/mandatory
	(string)translatedText/mandatory: translated_text
	(string)sourceLanguage/mandatory: source_language
	(string)translationLanguage/mandatory: translation_language
	(string)translationState/mandatory: translation_state
	vars
*/


public sealed record MitraExchange {
	/// <summary>
	/// As a record, two instances compare equal when all fourteen properties hold equal values. The
	/// public setters let a parsed instance be changed in place, and that also changes how it
	/// compares.
	/// </summary>
	public string direction { get; set; }
	public string speaker { get; set; }
	public string text { get; set; }
	public string status { get; set; }
	public string peerName { get; set; }
	public string peerPhoneNo { get; set; }
	public string peerContactId { get; set; }
	public string peerAssistantName { get; set; }
	public string peerAssistantAvatar { get; set; }
	public string reason { get; set; }
	public string translatedText { get; set; }
	public string sourceLanguage { get; set; }
	public string translationLanguage { get; set; }
	public string translationState { get; set; }

	public System.Collections.Generic.Dictionary<string,object> toJSON()
	{
		var atts = new System.Collections.Generic.Dictionary<string,object>();
		// Keys match the property names exactly. A field set to an empty string is still written,
		// because only null is skipped.
		if (this.direction != null) atts["direction"] = this.direction;
		if (this.speaker != null) atts["speaker"] = this.speaker;
		if (this.text != null) atts["text"] = this.text;
		if (this.status != null) atts["status"] = this.status;
		if (this.peerName != null) atts["peerName"] = this.peerName;
		if (this.peerPhoneNo != null) atts["peerPhoneNo"] = this.peerPhoneNo;
		if (this.peerContactId != null) atts["peerContactId"] = this.peerContactId;
		if (this.peerAssistantName != null) atts["peerAssistantName"] = this.peerAssistantName;
		if (this.peerAssistantAvatar != null) atts["peerAssistantAvatar"] = this.peerAssistantAvatar;
		if (this.reason != null) atts["reason"] = this.reason;
		// The translated text and the language fields are written independently, so a partly
		// filled translation gives only the keys that are set.
		if (this.translatedText != null) atts["translatedText"] = this.translatedText;
		if (this.sourceLanguage != null) atts["sourceLanguage"] = this.sourceLanguage;
		if (this.translationLanguage != null) atts["translationLanguage"] = this.translationLanguage;
		if (this.translationState != null) atts["translationState"] = this.translationState;
		return atts;
	}

	public static MitraExchange fromJSON(System.Collections.Generic.Dictionary<string,object> atts)
	{
		// Single-word names such as direction, text and reason are looked up under one key only,
		// because camelCase and snake_case spell them the same way. The other names pass both
		// spellings.
		return new MitraExchange()
		{
			direction = Structs.str(Structs.field(atts,"direction")),
			speaker = Structs.str(Structs.field(atts,"speaker")),
			text = Structs.str(Structs.field(atts,"text")),
			status = Structs.str(Structs.field(atts,"status")),
			peerName = Structs.str(Structs.field(atts,"peerName","peer_name")),
			peerPhoneNo = Structs.str(Structs.field(atts,"peerPhoneNo","peer_phone_no")),
			peerContactId = Structs.str(Structs.field(atts,"peerContactId","peer_contact_id")),
			peerAssistantName = Structs.str(Structs.field(atts,"peerAssistantName","peer_assistant_name")),
			peerAssistantAvatar = Structs.str(Structs.field(atts,"peerAssistantAvatar","peer_assistant_avatar")),
			reason = Structs.str(Structs.field(atts,"reason")),
			translatedText = Structs.str(Structs.field(atts,"translatedText","translated_text")),
			sourceLanguage = Structs.str(Structs.field(atts,"sourceLanguage","source_language")),
			translationLanguage = Structs.str(Structs.field(atts,"translationLanguage","translation_language")),
			translationState = Structs.str(Structs.field(atts,"translationState","translation_state"))
		};
	}

}

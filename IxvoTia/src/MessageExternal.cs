/*
 * Holds a host and a request id and maps them to and from a JSON attribute dictionary. Null values
 * are left out on output, and input may use either requestId or request_id.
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
	(string)host/mandatory
	(string)requestId/mandatory: request_id
	vars
*/


public sealed record MessageExternal {
	public string host { get; set; }
	public string requestId { get; set; }

	public System.Collections.Generic.Dictionary<string,object> toJSON()
	{
		var atts = new System.Collections.Generic.Dictionary<string,object>();
		// A new dictionary is built on each call, so callers can change it without touching the
		// record.
		if (this.host != null) atts["host"] = this.host;
		if (this.requestId != null) atts["requestId"] = this.requestId;
		return atts;
	}

	public static MessageExternal fromJSON(System.Collections.Generic.Dictionary<string,object> atts)
	{
		return new MessageExternal()
		{
			host = Structs.str(Structs.field(atts,"host")),
			requestId = Structs.str(Structs.field(atts,"requestId","request_id"))
		};
	}

}

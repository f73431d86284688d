/*
 * Wraps a single request id for conversion to and from a JSON attribute dictionary. toJSON returns
 * an empty dictionary when the id is null, and fromJSON looks the id up as mcpRequestId or
 * mcp_request_id.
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
	(string)mcpRequestId/mandatory: mcp_request_id
	vars
*/


public sealed record MessageOrigin {
	public string mcpRequestId { get; set; }

	public System.Collections.Generic.Dictionary<string,object> toJSON()
	{
		var atts = new System.Collections.Generic.Dictionary<string,object>();
		if (this.mcpRequestId != null) atts["mcpRequestId"] = this.mcpRequestId;
		return atts;
	}

	public static MessageOrigin fromJSON(System.Collections.Generic.Dictionary<string,object> atts)
	{
		return new MessageOrigin()
		{
			mcpRequestId = Structs.str(Structs.field(atts,"mcpRequestId","mcp_request_id"))
		};
	}

}

/*
 * Holds a compacted memory list with its token counts and converts it to and from a dictionary.
 * toJSON skips null properties and turns each MemoryStruct into its own nested dictionary;
 * fromJSON reverses this by parsing each list element with MemoryStruct.fromJSON through
 * Structs.body, and accepts source_tokens as an alias.
 */
namespace IxvoTia;
public sealed record CompactContext
{
  public List<MemoryStruct>? memory {get; set;}
  public int? tokens {get; set;}
  public int? sourceTokens {get; set;}
  public int? target {get; set;}
  public string? at {get; set;}
  public Dictionary<string, object?> toJSON()
  {
    Dictionary<string, object?> attributes = [];
    // The cast to object makes the result a List<object> that holds each entry's dictionary, not
    // the MemoryStruct itself.
    if (this.memory != null)
      attributes["memory"] = this.memory.Select(value => (object)value.toJSON()).ToList();
    if (this.tokens != null)
      attributes["tokens"] = this.tokens;
    if (this.sourceTokens != null)
      attributes["sourceTokens"] = this.sourceTokens;
    if (this.target != null)
      attributes["target"] = this.target;
    if (this.at != null)
      attributes["at"] = this.at;
    return attributes;
  }
  public static CompactContext fromJSON(Dictionary<string, object?> atts)
  {
    return new()
    {
      memory = Structs.list(Structs.field(atts, "memory"), value => { return Structs.body(value, MemoryStruct.fromJSON); }),
      tokens = Structs.integer(Structs.field(atts, "tokens")),
      sourceTokens = Structs.integer(Structs.field(atts, "sourceTokens", "source_tokens")),
      target = Structs.integer(Structs.field(atts, "target")),
      at = Structs.str(Structs.field(atts, "at")),
    };
  }
}

/*
 * Record of optional audio details that converts to and from a string-keyed dictionary; toJSON
 * writes only the properties that are set, and fromJSON reads them back through the Structs
 * helpers, also accepting the snake_case key duration_seconds.
 */
namespace IxvoTia;
public sealed record CallAudioStruct
{
  public string? mode {get; set;}
  public string? path {get; set;}
  public string? name {get; set;}
  public double? durationSeconds {get; set;}
  public Dictionary<string, object?> toJSON()
  {
    Dictionary<string, object?> attributes = [];
    // A null property is left out of the dictionary rather than stored with a null value.
    if (this.mode != null)
      attributes["mode"] = this.mode;
    if (this.path != null)
      attributes["path"] = this.path;
    if (this.name != null)
      attributes["name"] = this.name;
    if (this.durationSeconds != null)
      attributes["durationSeconds"] = this.durationSeconds;
    return attributes;
  }
  public static CallAudioStruct fromJSON(Dictionary<string, object?> atts)
  {
    return new()
    {
      mode = Structs.str(Structs.field(atts, "mode")),
      path = Structs.str(Structs.field(atts, "path")),
      name = Structs.str(Structs.field(atts, "name")),
      durationSeconds = Structs.number(Structs.field(atts, "durationSeconds", "duration_seconds")),
    };
  }
}

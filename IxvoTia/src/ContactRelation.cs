/*
 * Converts a labelled relation name to and from a string-keyed dictionary, leaving null fields out
 * of the output.
 */
using System.Collections.Generic;

namespace IxvoTia {

/// Relation stored on a local contact.
public sealed record ContactRelation {
  public string? label { get; set; }
  public string? name { get; set; }

  /// <summary>
  /// With both fields null the result is an empty dictionary, not null.
  /// </summary>
  public Dictionary<string, object> toJSON() {
    var obj = new Dictionary<string, object>();
    if (label != null) { obj["label"] = label; }
    if (name != null) { obj["name"] = name; }
    return obj;
  }

  public static ContactRelation fromJSON(Dictionary<string, object> atts) {
    return new ContactRelation {
      label = Structs.str(Structs.field(atts, "label")),
      name = Structs.str(Structs.field(atts, "name")),
    };
  }
}

}

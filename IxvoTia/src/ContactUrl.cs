/*
 * Converts a labelled URL to and from a string-keyed dictionary, leaving null fields out of the
 * output.
 */
using System.Collections.Generic;

namespace IxvoTia {

/// URL stored on a local contact.
public sealed record ContactUrl {
  public string? label { get; set; }
  public string? url { get; set; }

  public Dictionary<string, object> toJSON() {
    var obj = new Dictionary<string, object>();
    if (label != null) { obj["label"] = label; }
    if (url != null) { obj["url"] = url; }
    return obj;
  }

  /// <summary>
  /// Reads label and url under a single key each, through Structs.field and Structs.str.
  /// </summary>
  public static ContactUrl fromJSON(Dictionary<string, object> atts) {
    return new ContactUrl {
      label = Structs.str(Structs.field(atts, "label")),
      url = Structs.str(Structs.field(atts, "url")),
    };
  }
}

}

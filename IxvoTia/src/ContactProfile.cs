/*
 * Converts a social profile's service, username and URL to and from a string-keyed dictionary,
 * dropping null fields on output and reading each key through the Structs helpers.
 */
using System.Collections.Generic;

namespace IxvoTia {

/// Social profile stored on a local contact.
public sealed record ContactProfile {
  public string? service { get; set; }
  public string? username { get; set; }
  public string? url { get; set; }

  public Dictionary<string, object> toJSON() {
    var obj = new Dictionary<string, object>();
    if (service != null) { obj["service"] = service; }
    if (username != null) { obj["username"] = username; }
    if (url != null) { obj["url"] = url; }
    return obj;
  }

  /// <summary>
  /// Unlike ContactCard and ContactPostalAddress, this accepts no snake_case alias for any key.
  /// </summary>
  public static ContactProfile fromJSON(Dictionary<string, object> atts) {
    return new ContactProfile {
      service = Structs.str(Structs.field(atts, "service")),
      username = Structs.str(Structs.field(atts, "username")),
      url = Structs.str(Structs.field(atts, "url")),
    };
  }
}

}

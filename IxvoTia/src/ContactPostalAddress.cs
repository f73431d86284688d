/*
 * Converts a postal address of six optional strings to and from a string-keyed dictionary. toJSON
 * leaves out null fields, and fromJSON reads each key through the Structs helpers.
 */
using System.Collections.Generic;

namespace IxvoTia {

/// Postal address stored on a local contact.
public sealed record ContactPostalAddress {
  public string? label { get; set; }
  public string? street { get; set; }
  public string? city { get; set; }
  public string? state { get; set; }
  public string? postalCode { get; set; }
  public string? country { get; set; }

  /// <summary>
  /// Keys are always written in camelCase, so postalCode never comes out as postal_code, even when
  /// it was read under that key.
  /// </summary>
  public Dictionary<string, object> toJSON() {
    var obj = new Dictionary<string, object>();
    if (label != null) { obj["label"] = label; }
    if (street != null) { obj["street"] = street; }
    if (city != null) { obj["city"] = city; }
    if (state != null) { obj["state"] = state; }
    if (postalCode != null) { obj["postalCode"] = postalCode; }
    if (country != null) { obj["country"] = country; }
    return obj;
  }

  /// <summary>
  /// postalCode also accepts the snake_case key postal_code, while every other field is looked up
  /// under one key.
  /// </summary>
  public static ContactPostalAddress fromJSON(Dictionary<string, object> atts) {
    return new ContactPostalAddress {
      label = Structs.str(Structs.field(atts, "label")),
      street = Structs.str(Structs.field(atts, "street")),
      city = Structs.str(Structs.field(atts, "city")),
      state = Structs.str(Structs.field(atts, "state")),
      postalCode = Structs.str(Structs.field(atts, "postalCode", "postal_code")),
      country = Structs.str(Structs.field(atts, "country")),
    };
  }
}

}

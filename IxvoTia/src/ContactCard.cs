/*
 * Converts a contact's optional extra details to and from a string-keyed dictionary. toJSON writes
 * only the properties that are set, and turns each nested date, address, relation, URL and profile
 * into a dictionary through that type's own toJSON. fromJSON reverses this through the Structs
 * helpers and each nested type's fromJSON. Output keys are camelCase, while some inputs also
 * accept a snake_case spelling.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxvoTia {

/// Private contact card attached to a local contact.
public sealed record ContactCard {
  public string? nickname { get; set; }
  public string? phoneticName { get; set; }
  public string? organization { get; set; }
  public string? department { get; set; }
  public string? jobTitle { get; set; }
  public ContactDate? birthday { get; set; }
  /// <summary>
  /// Record equality compares this list and the other list properties by reference, not by their
  /// contents.
  /// </summary>
  public List<ContactDate>? dates { get; set; }
  public List<ContactPostalAddress>? postalAddresses { get; set; }
  public List<ContactRelation>? relations { get; set; }
  public List<ContactUrl>? urls { get; set; }
  public List<ContactProfile>? profiles { get; set; }

  /// <summary>
  /// A null property is left out, but an empty list is still written, so unset and empty stay
  /// distinct in the output.
  /// </summary>
  public Dictionary<string, object> toJSON() {
    var obj = new Dictionary<string, object>();
    if (nickname != null) { obj["nickname"] = nickname; }
    if (phoneticName != null) { obj["phoneticName"] = phoneticName; }
    if (organization != null) { obj["organization"] = organization; }
    if (department != null) { obj["department"] = department; }
    if (jobTitle != null) { obj["jobTitle"] = jobTitle; }
    if (birthday != null) { obj["birthday"] = birthday.toJSON(); }
    // The cast makes the stored value a List<object> of per-item dictionaries.
    if (dates != null) { obj["dates"] = dates.Select(value => (object)value.toJSON()).ToList(); }
    if (postalAddresses != null) {
      obj["postalAddresses"] = postalAddresses.Select(value => (object)value.toJSON()).ToList();
    }
    if (relations != null) { obj["relations"] = relations.Select(value => (object)value.toJSON()).ToList(); }
    if (urls != null) { obj["urls"] = urls.Select(value => (object)value.toJSON()).ToList(); }
    if (profiles != null) { obj["profiles"] = profiles.Select(value => (object)value.toJSON()).ToList(); }
    return obj;
  }

  /// <summary>
  /// For list properties, Structs.list gets a callback that runs Structs.body with the element
  /// type's fromJSON on each item.
  /// </summary>
  public static ContactCard fromJSON(Dictionary<string, object> atts) {
    return new ContactCard {
      nickname = Structs.str(Structs.field(atts, "nickname")),
      phoneticName = Structs.str(Structs.field(atts, "phoneticName", "phonetic_name")),
      organization = Structs.str(Structs.field(atts, "organization")),
      department = Structs.str(Structs.field(atts, "department")),
      jobTitle = Structs.str(Structs.field(atts, "jobTitle", "job_title")),
      birthday = Structs.body<ContactDate>(Structs.field(atts, "birthday"), ContactDate.fromJSON),
      dates = Structs.list<ContactDate>(Structs.field(atts, "dates"), value => Structs.body<ContactDate>(value, ContactDate.fromJSON)),
      postalAddresses = Structs.list<ContactPostalAddress>(
        Structs.field(atts, "postalAddresses", "postal_addresses"),
        value => Structs.body<ContactPostalAddress>(value, ContactPostalAddress.fromJSON)
      ),
      relations = Structs.list<ContactRelation>(Structs.field(atts, "relations"), value => Structs.body<ContactRelation>(value, ContactRelation.fromJSON)),
      urls = Structs.list<ContactUrl>(Structs.field(atts, "urls"), value => Structs.body<ContactUrl>(value, ContactUrl.fromJSON)),
      profiles = Structs.list<ContactProfile>(Structs.field(atts, "profiles"), value => Structs.body<ContactProfile>(value, ContactProfile.fromJSON)),
    };
  }
}

}

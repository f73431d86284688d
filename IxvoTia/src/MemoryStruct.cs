/*
 * Converts a memory record to and from a string-keyed dictionary, and gives it a fixed text form.
 * fromJSON reads each member through Structs helpers, passing Structs.field the camelCase key and,
 * for multiword names, the snake_case key as well. toJSON writes camelCase keys only and leaves
 * out unset members. ToString replaces the record's generated text with a layout built by
 * PrintMembers.
 */
using System.Collections.Generic;
using System.Text;
using Acheron;

namespace IxvoTia {

/// <summary>
/// Every member is optional and settable. Record equality compares the list members by reference,
/// not by their items.
/// </summary>
public sealed record MemoryStruct {
  public string id { get; set; }
  public string updatedAt { get; set; }
  public string memoryTitle { get; set; }
  public List<string> memories { get; set; }
  public string type { get; set; }
  public string sourceId { get; set; }
  public string url { get; set; }
  public string lastChecked { get; set; }
  public string watchFor { get; set; }
  public string content { get; set; }
  public MemorySourceStruct source { get; set; }
  public List<string> connectorIds { get; set; }
  public bool? jiraPrivacyReviewRequired { get; set; }
  public string jiraSourceMemoryId { get; set; }

  /// <summary>
  /// Adds a key only when its member is set, so a record with only id set gives a one-entry
  /// dictionary rather than fourteen entries.
  /// </summary>
  public Dictionary<string, object> toJSON() {
    var json = new Dictionary<string, object>();
    if (id != null) json["id"] = id;
    if (updatedAt != null) json["updatedAt"] = updatedAt;
    if (memoryTitle != null) json["memoryTitle"] = memoryTitle;
    // The list object itself goes into the dictionary, not a copy, so changing it there also
    // changes this record.
    if (memories != null) json["memories"] = memories;
    if (type != null) json["type"] = type;
    if (sourceId != null) json["sourceId"] = sourceId;
    if (url != null) json["url"] = url;
    if (lastChecked != null) json["lastChecked"] = lastChecked;
    if (watchFor != null) json["watchFor"] = watchFor;
    if (content != null) json["content"] = content;
    // The nested source is stored as the result of its own toJSON, not as the MemorySourceStruct
    // object.
    if (source != null) json["source"] = source.toJSON();
    if (connectorIds != null) json["connectorIds"] = connectorIds;
    // HasValue is tested rather than the value, so an explicit false is still written and only an
    // unset flag is left out.
    if (jiraPrivacyReviewRequired.HasValue) json["jiraPrivacyReviewRequired"] = jiraPrivacyReviewRequired.Value;
    if (jiraSourceMemoryId != null) json["jiraSourceMemoryId"] = jiraSourceMemoryId;
    return json;
  }

  /// <summary>
  /// No member is required, so a dictionary missing every key still gives an instance. The second
  /// key argument is null for single-word names.
  /// </summary>
  public static MemoryStruct fromJSON(Dictionary<string, object> atts) {
    return new MemoryStruct {
      id = Structs.str(Structs.field(atts, "id", null)),
      updatedAt = Structs.str(Structs.field(atts, "updatedAt", "updated_at")),
      memoryTitle = Structs.str(Structs.field(atts, "memoryTitle", "memory_title")),
      memories = Structs.list(Structs.field(atts, "memories", null), val => Structs.str(val)),
      type = Structs.str(Structs.field(atts, "type", null)),
      sourceId = Structs.str(Structs.field(atts, "sourceId", "source_id")),
      url = Structs.str(Structs.field(atts, "url", null)),
      lastChecked = Structs.str(Structs.field(atts, "lastChecked", "last_checked")),
      watchFor = Structs.str(Structs.field(atts, "watchFor", "watch_for")),
      content = Structs.str(Structs.field(atts, "content", null)),
      source = Structs.body(Structs.field(atts, "source", null), MemorySourceStruct.fromJSON),
      connectorIds = Structs.list(Structs.field(atts, "connectorIds", "connector_ids"), val => Structs.str(val)),
      jiraPrivacyReviewRequired = Structs.boolean(Structs.field(atts, "jiraPrivacyReviewRequired", "jira_privacy_review_required")),
      jiraSourceMemoryId = Structs.str(Structs.field(atts, "jiraSourceMemoryId", "jira_source_memory_id"))
    };
  }

  public override string ToString() {
    var builder = new StringBuilder();
    builder.Append("MemoryStruct");
    builder.Append(" { ");
    // PrintMembers returns true, so a space always comes before the closing brace.
    if (PrintMembers(builder)) builder.Append(' ');
    builder.Append('}');
    return builder.ToString();
  }

  bool PrintMembers(StringBuilder builder) {
    // Throws InsufficientExecutionStackException when the stack is nearly used up, which guards
    // the nested ToString reached through source.
    System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

    builder.Append("id = ");
    builder.Append(id);
    builder.Append(", updatedAt = ");
    builder.Append(updatedAt);
    builder.Append(", memoryTitle = ");
    builder.Append(memoryTitle);
    builder.Append(", memories = ");
    // Append(object) uses the List's ToString, which prints its type name rather than its items;
    // connectorIds prints the same way.
    builder.Append(memories);
    builder.Append(", type = ");
    builder.Append(type);
    builder.Append(", sourceId = ");
    builder.Append(sourceId);
    builder.Append(", url = ");
    builder.Append(url);
    builder.Append(", lastChecked = ");
    builder.Append(lastChecked);
    builder.Append(", watchFor = ");
    builder.Append(watchFor);
    builder.Append(", content = ");
    builder.Append(content);
    builder.Append(", source = ");
    builder.Append(source);
    builder.Append(", connectorIds = ");
    builder.Append(connectorIds);
    builder.Append(", jiraPrivacyReviewRequired = ");
    builder.Append(jiraPrivacyReviewRequired);
    builder.Append(", jiraSourceMemoryId = ");
    builder.Append(jiraSourceMemoryId);

    return true;
  }
}

}

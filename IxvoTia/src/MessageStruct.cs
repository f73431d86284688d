/*
 * Converts a chat message to and from a row dictionary with snake_case keys. fromRow checks each
 * required field and returns null at the first one missing; toRow writes every column, including
 * optional ones that are null. The body column holds the dictionary from MessageBody.toJSON and is
 * read back through MessageBody.fromJSON.
 */
using System.Collections.Generic;
using System.Text;
using Acheron;

namespace IxvoTia {

/// <summary>
/// The required modifiers force initializers to set these members, so fromRow gathers each one
/// first and builds the record only once all are known.
/// </summary>
public sealed record MessageStruct {
  public required string id { get; set; }
  public required string userId { get; set; }
  public required string assistantId { get; set; }
  public string conversationId { get; set; }
  public string replyToId { get; set; }
  public string role { get; set; }
  public string status { get; set; }
  public string message { get; set; }
  public required bool deleted { get; set; }
  public required MessageBody body { get; set; }
  public required Date createdAt { get; set; }
  public required Date updatedAt { get; set; }

  /// <summary>
  /// Every key is always present, so unset optional members such as conversationId map to null
  /// instead of being left out.
  /// </summary>
  public Dictionary<string, object> toRow() {
    return new Dictionary<string, object> {
      { "id", id },
      { "user_id", userId },
      { "assistant_id", assistantId },
      { "conversation_id", conversationId },
      { "reply_to_id", replyToId },
      { "role", role },
      { "status", status },
      { "message", message },
      { "deleted", deleted },
      { "body", body.toJSON() },
      { "created_at", createdAt },
      { "updated_at", updatedAt }
    };
  }

  /// <summary>
  /// Checks run in order, so a row with id but no user_id gives null without assistant_id or any
  /// later key being read.
  /// </summary>
  public static MessageStruct? fromRow(Dictionary<string, object> atts) {
    string id = Structs.str(Structs.field(atts, "id", null));
    if (id is null) return null;
    // The snake_case key is passed first and the camelCase key second, the reverse of the order in
    // MemoryStruct.
    string userId = Structs.str(Structs.field(atts, "user_id", "userId"));
    if (userId is null) return null;
    string assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId"));
    if (assistantId is null) return null;

    bool deleted;
    // Only a missing value fails. A stored false gives deleted = false, and parsing goes on.
    var deletedNullable = Structs.boolean(Structs.field(atts, "deleted", null));
    if (deletedNullable is not null) deleted = (bool) deletedNullable;
    else return null;

    // A missing body, or one that is not a Dictionary<string, object>, is parsed as an empty
    // dictionary, so the body never makes fromRow return null.
    var body = MessageBody.fromJSON((Structs.field(atts, "body", null) as Dictionary<string, object>) ?? new Dictionary<string, object>());

    Date createdAt;
    var createdAtNullable = Structs.date(Structs.field(atts, "created_at", "createdAt"));
    if (createdAtNullable is not null) createdAt = (Date) createdAtNullable;
    else return null;

    Date updatedAt;
    var updatedAtNullable = Structs.date(Structs.field(atts, "updated_at", "updatedAt"));
    if (updatedAtNullable is not null) updatedAt = (Date) updatedAtNullable;
    else return null;

    // Optional columns are read here without checks, so any of them may be null.
    return new MessageStruct {
      id = id,
      userId = userId,
      assistantId = assistantId,
      conversationId = Structs.str(Structs.field(atts, "conversation_id", "conversationId")),
      replyToId = Structs.str(Structs.field(atts, "reply_to_id", "replyToId")),
      role = Structs.str(Structs.field(atts, "role", null)),
      status = Structs.str(Structs.field(atts, "status", null)),
      message = Structs.str(Structs.field(atts, "message", null)),
      deleted = deleted,
      body = body,
      createdAt = createdAt,
      updatedAt = updatedAt
    };
  }

  public override string ToString() {
    var builder = new StringBuilder();
    builder.Append("MessageStruct");
    builder.Append(" { ");
    // PrintMembers returns true, so a space always comes before the closing brace.
    if (PrintMembers(builder)) builder.Append(' ');
    builder.Append('}');
    return builder.ToString();
  }

  bool PrintMembers(StringBuilder builder) {
    System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

    builder.Append("id = ");
    builder.Append(this.id);
    builder.Append(", userId = ");
    builder.Append(this.userId);
    builder.Append(", assistantId = ");
    builder.Append(this.assistantId);
    builder.Append(", conversationId = ");
    builder.Append(this.conversationId);
    builder.Append(", replyToId = ");
    builder.Append(replyToId);
    builder.Append(", role = ");
    builder.Append(this.role);
    builder.Append(", status = ");
    builder.Append(this.status);
    builder.Append(", message = ");
    builder.Append(this.message);
    builder.Append(", deleted = ");
    // deleted is a bool and always prints as True or False, while null strings and dates print
    // nothing.
    builder.Append(deleted);
    builder.Append(", body = ");
    builder.Append(body);
    builder.Append(", createdAt = ");
    builder.Append(createdAt);
    builder.Append(", updatedAt = ");
    builder.Append(updatedAt);

    return true;
  }
}

}

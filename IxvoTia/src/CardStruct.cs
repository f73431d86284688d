/*
 * Maps a card record to and from a row dictionary with snake_case keys. toRow always writes all
 * ten keys, including optional ones that are null, while fromRow rebuilds the record and accepts
 * both snake_case and camelCase keys for multi-word fields.
 */
using Acheron;
namespace IxvoTia;
public sealed record CardStruct
{
  public required string id {get; set;}
  public string? userId {get; set;}
  public string? assistantId {get; set;}
  public required string title {get; set;}
  public required string message {get; set;}
  public required string source {get; set;}
  public required string icon {get; set;}
  public string? action {get; set;}
  public required Date createdAt {get; set;}
  public required Date updatedAt {get; set;}
  public Dictionary<string, object?> toRow()
  {
    return new()
    {
      ["id"] = this.id,
      ["user_id"] = this.userId,
      ["assistant_id"] = this.assistantId,
      ["title"] = this.title,
      ["message"] = this.message,
      ["source"] = this.source,
      ["icon"] = this.icon,
      ["action"] = this.action,
      ["created_at"] = this.createdAt,
      ["updated_at"] = this.updatedAt,
    };
  }
  /// <summary>
  /// Returns null instead of throwing as soon as Structs yields null for any required field,
  /// checked in declaration order; missing optional userId, assistantId or action values simply
  /// stay null.
  /// </summary>
  public static CardStruct? fromRow(Dictionary<string, object?> atts)
  {
    var id = Structs.str(Structs.field(atts, "id"));
    if (id == null) return null;
    var title = Structs.str(Structs.field(atts, "title"));
    if (title == null) return null;
    var message = Structs.str(Structs.field(atts, "message"));
    if (message == null) return null;
    var source = Structs.str(Structs.field(atts, "source"));
    if (source == null) return null;
    var icon = Structs.str(Structs.field(atts, "icon"));
    if (icon == null) return null;
    // Dates are read as nullable values, so the .Value calls below are reached only after both
    // null checks pass.
    var createdAt = Structs.date(Structs.field(atts, "created_at", "createdAt"));
    if (createdAt == null) return null;
    var updatedAt = Structs.date(Structs.field(atts, "updated_at", "updatedAt"));
    if (updatedAt == null) return null;
    return new()
    {
      id = id,
      userId = Structs.str(Structs.field(atts, "user_id", "userId")),
      assistantId = Structs.str(Structs.field(atts, "assistant_id", "assistantId")),
      title = title,
      message = message,
      source = source,
      icon = icon,
      action = Structs.str(Structs.field(atts, "action")),
      createdAt = createdAt.Value,
      updatedAt = updatedAt.Value,
    };
  }
}

using Acheron;

namespace IxvoTia;

public class TodoItem : Observed
{
  public TodoStruct raw;

  public TodoItem(TodoStruct raw)
  {
    this.raw = raw;
  }

  public string id => raw.id;
  public string name => raw.name;
  /// <summary>
  /// A missing detail reads as an empty string.
  /// </summary>
  public string detail => raw.body.detail ?? "";
  public Date? dueAt => raw.dueAt;
  public string status => raw.status;
  /// <summary>
  /// Status comparison is exact and case-sensitive.
  /// </summary>
  public bool isDone => status == "done";
  public bool isDropped => status == "dropped";
  public string? docketDate => raw.body.docketDate;
  /// <summary>
  /// A missing rank reads as 0.
  /// </summary>
  public double docketRank => raw.body.docketRank ?? 0;
  public override string iden => raw.id;
  public override Date updatedAt => raw.updatedAt;
}

using Acheron;

namespace IxvoTia;

/// <summary>
/// An item in the folder structure of memories.
/// </summary>
public class FolderItem
  {
  public readonly string name;

  public readonly string fullPath;

  public readonly int memoryCount;

  public readonly Date? updatedDate;


  /// <summary>
  /// Plain holder; the count and date are stored exactly as supplied, with no check on them.
  /// </summary>
  public FolderItem (string name, string fullPath, int memoryCount, Date? updatedDate = null)
    {
    this.name = name;

    this.fullPath = fullPath;

    this.memoryCount = memoryCount;

    this.updatedDate = updatedDate;
    }
  }

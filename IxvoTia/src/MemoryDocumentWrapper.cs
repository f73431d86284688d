namespace IxvoTia;

/// <summary>
/// An indexable, displayable representation of a memory group.
/// </summary>
public class MemoryDocumentWrapper
  {
  public readonly MemoryGroup group;

  public readonly string displayTitle;

  public MemoryDocumentWrapper (MemoryGroup group, string? displayTitle = null)
    {
    this.group =
      group;

    // Without an explicit title, uses the group's leaf title, the last path segment.
    this.displayTitle =
      displayTitle ?? group.leafTitle;
    }
  }

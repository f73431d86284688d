using System;
using System.Linq;
using Acheron;

namespace IxvoTia;

/// <summary>
/// An indexable, displayable representation of a knowledge source.
/// </summary>
public class KnowledgeSourceWrapper
  {
  public readonly KnowledgeSource source;

  public readonly string displayTitle;

  public KnowledgeSourceWrapper (KnowledgeSource source, string? displayTitle = null)
    {
    this.source =
      source;

    // Without an explicit title, falls back to the last slash-separated segment of the memory
    // title.
    this.displayTitle =
      displayTitle ?? source.memoryTitle.Split ('/').Last ();
    }
  }

namespace IxvoTia;

/// <summary>
/// Represents a selected memory within a group.
/// </summary>
public readonly record struct SelectedMemory (
  string groupTitle,
  string memory
  );

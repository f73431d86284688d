/*
 * Lays out up to three square media cells in a row and hides the cells that have no item.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Acheron;

namespace IxvoTia;

internal sealed class AssistantMediaRowCell : AEView {
  private readonly List<AssistantMediaCell> cells = Enumerable.Range(0, 3)
    .Select((int _) => new AssistantMediaCell()).ToList();
  private double side;

  public AssistantMediaRowCell() {
    base.Background = null;
    foreach (AssistantMediaCell cell in cells) { ViewAcheron.addSubview(this, cell); }
  }

  public void load(List<AssistantSharedItem> items, double side,
    Action<AssistantSharedItem, UIElement> onSelect) {
    this.side = side;
    for (int index = 0; index < cells.Count; ++index) {
      AssistantMediaCell cell = cells[index];
      ViewAcheron.set_isHidden(cell, index >= items.Count);
      if (index >= items.Count) { continue; }
      AssistantSharedItem item = items[index];
      cell.load(item, side);
      // Each closure captures this iteration's item and cell, so a selection reports the matching
      // pair.
      cell.onSelect = () => onSelect(item, cell);
    }
    setNeedsLayout();
  }

  public override void layoutSubviews() {
    for (int index = 0; index < cells.Count; ++index) {
      // Cells step by side plus 3 units from a 16-unit inset. With side 100 at scale 1, they sit
      // at x = 16, 119 and 222.
      ViewAcheron.topLeft(cells[index], Units.s(16) + index * (side + Units.s(3)), 0, side, side);
    }
  }
}

/*
 * Lists every VaultEntryKind value as a table row and reports the tapped kind through onPick. The
 * enum values are cached once, so a row index maps straight to a kind. Rows are VaultKindCell
 * instances reused under the key "kind"; load refills a cell and requests layout, and
 * layoutSubviews places the tile, title and chevron.
 */
using System;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;
using Acheron;
using Windows.UI;

namespace IxvoTia;

/// <summary>Category picker shown before creating a new vault item.</summary>
public class VaultKindPickerViewController : SettingsTableViewController
{
    public Action<VaultEntryKind> onPick;

    /// <summary>
    /// Row order and selection lookup both follow the enum's declaration order.
    /// </summary>
    readonly VaultEntryKind[] kinds = Enum.GetValues<VaultEntryKind>();

    public VaultKindPickerViewController() : base(true) { }

    public override void setupSubviews()
    {
        base.setupSubviews();
        title = "New Item".localized;
        tableView.rowHeight = Units.s(46);
        tableView.Background = null;
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        tableView.separatorColor = Theme.separator;
    }

    public override int numberOfRows(AETableView tableView, int section) => kinds.Length;

    public override Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
    {
        // Cells are reused, so load must reset everything a row shows; the factory runs only when
        // no cell is free.
        var c = tableView.dequeue<VaultKindCell>("kind", () => new VaultKindCell());
        c.load(kinds[indexPath.row]);
        return c;
    }

    public override double heightForRow(AETableView tableView, IndexPath indexPath) =>
        Units.s(46);

    /// <summary>
    /// When onPick is unset, a tap does nothing.
    /// </summary>
    public override void didSelectRow(AETableView tableView, IndexPath indexPath) =>
        onPick?.Invoke(kinds[indexPath.row]);
}

/// <summary>A category row: colored icon tile, title, and chevron.</summary>
class VaultKindCell : DMTableViewCell
{
    readonly ImageView tileView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFill };
    readonly Label titleLabel = new Label();
    readonly ImageView chevron = new ImageView(Image.named("sChevron")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };

    public VaultKindCell() : base()
    {
        this.addSubview(tileView);
        this.addSubview(titleLabel);
        // In right-to-left layouts the chevron is flipped horizontally about its center so that it
        // points the other way.
        if (Screen.layoutIsRTL)
        {
            chevron.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
            chevron.RenderTransform = new ScaleTransform { ScaleX = -1 };
        }
        this.addSubview(chevron);
    }

    public void load(VaultEntryKind kind)
    {
        tileView.image = PermissionTiles.tile(Units.s(28), kind.tileColor,
            Image.named(kind.iconName), ColorAcheron.white, 0.62);
        titleLabel.text = kind.title;
        chevron.tintColor = Theme.textBold;
        AutomationProperties.SetName(this, kind.title);
        setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        double inset = ScreenSettings.rowInset,
               titleLeft = inset + Units.s(28) + Units.s(10);
        tileView.left(inset, 0, Units.s(28), Units.s(28));
        // The radius is 22% of the tile side, so a 28-unit tile gets about 6.16.
        tileView.cornerRadius = Units.s(28) * 0.22;
        chevron.right(-inset, 0, Units.s(16), Units.s(16));
        titleLabel.pen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textBold, Alignment.left);
        // The width is what remains after the left inset, the 28-unit tile, the 10-unit gap, the
        // right inset and 24 units for the chevron. It is clamped at zero so narrow rows get no
        // negative width.
        titleLabel.left(titleLeft, 0, Math.Max(0, this.width - titleLeft - inset - Units.s(24)), Units.s(22));
    }
}

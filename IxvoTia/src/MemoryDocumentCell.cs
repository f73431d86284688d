/*
 * Shows one memory group as a table row: a title of up to two lines, a line with the memory count
 * and optional updated time, and a trailing chevron that a selection circle replaces in selection
 * mode. Both selection properties store their value and then call updateSelectionAppearance, which
 * swaps the circle and chevron and asks for a new layout. layoutSubviews then moves the text
 * column depending on the mode. configure fills the text from a MemoryGroup and can be called
 * again on a reused cell.
 */
using Acheron;
using System;

namespace IxvoTia
{
    public class MemoryDocumentCell : DMTableViewCell
    {
        bool _isInSelectionMode;
        public bool isInSelectionMode
        {
            get => _isInSelectionMode;
            // Any assignment, even of the same value, redraws the icons and re-runs layout.
            set
            {
                _isInSelectionMode = value;
                updateSelectionAppearance();
            }
        }

        bool _isMemorySelected;
        public bool isMemorySelected
        {
            get => _isMemorySelected;
            // Flips the circle between filled checkmark and empty outline; it has no visible
            // effect unless selection mode is on.
            set
            {
                _isMemorySelected = value;
                updateSelectionAppearance();
            }
        }

        readonly Label titleLabel = new Label(null, null) { numberOfLines = 2 };
        readonly Label updatedLabel = new Label(null, null);
        readonly ImageView chevron = new ImageView(Image.named("sChevron")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };
        readonly ImageView selectCircle = MemorySelectCircle.make();

        public MemoryDocumentCell() : base(AETableViewCell.Style.@default)
        {
            chevron.tintColor = Theme.textBold;
            // Mirrors the chevron about its center in right-to-left layouts so it points in the
            // reading direction.
            if (Screen.layoutIsRTL)
            {
                chevron.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
                chevron.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform { ScaleX = -1 };
            }
            this.addSubview(titleLabel);
            this.addSubview(updatedLabel);
            this.addSubview(chevron);
            this.addSubview(selectCircle);
            // Applies the initial state, where both flags are false: circle hidden and chevron
            // shown.
            updateSelectionAppearance();
        }

        public void configure(MemoryGroup group, string displayTitle = null)
        {
            // A non-null displayTitle takes precedence over the group's leafTitle.
            titleLabel.text = displayTitle ?? group.leafTitle;
            string memoriesString = StringAcheron.format("%lld memories".localized, group.memories.Count);
            // With no updated date only the count is shown, for example "3 memories".
            updatedLabel.text = group.updatedDate.HasValue
                ? StringAcheron.format("%@ · Updated %@".localized, memoriesString, group.updatedDate.Value.relativeFormatted())
                : memoriesString;
        }

        void updateSelectionAppearance()
        {
            selectCircle.isHidden = !isInSelectionMode;
            selectCircle.alpha = 1;
            selectCircle.image = ImageDaltalia.daltalia(isMemorySelected ? "checkmark.circle.fill" : "circle");
            selectCircle.tintColor = isMemorySelected ? ColorMitra.mitraAccentText : Theme.textBold.alpha(0.3);
            chevron.isHidden = isInSelectionMode;
            // A layout pass is needed because the text column's insets depend on selection mode.
            setNeedsLayout();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            var inset = ScreenSettings.rowInset;
            // Selection mode reserves 36 scaled units on the left for the 24-unit circle;
            // otherwise 26 units on the right are kept free for the 16-unit chevron.
            var left = isInSelectionMode ? (inset + Units.s(36d)) : inset;
            var right = isInSelectionMode ? inset : (inset + Units.s(26d));

            titleLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold, Alignment.left);
            updatedLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left);

            selectCircle.left(inset, 0, Units.s(24d), Units.s(24d));
            chevron.right(-inset, 0, Units.s(16d), Units.s(16d));
            titleLabel.topLeft(left, Units.s(8d), this.width - left - right, Units.s(40d));
            // The subtitle is placed 2 units below the title's fixed 40-unit frame, so its
            // position does not depend on how many lines the title uses.
            updatedLabel.topLeft(left, titleLabel.bottomEdge + Units.s(2d), this.width - left - right, Units.s(18d));
        }
    }
}

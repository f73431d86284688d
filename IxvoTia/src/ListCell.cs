/*
 * Table cell with a wrapping label and an optional chevron that is mirrored horizontally in
 * right-to-left layouts. Subclasses override load to fill the cell from a row object.
 */
namespace IxvoTia
{
    public class ListCell: DMTableViewCell
    {
        public readonly Label label = new Label() { numberOfLines = 0 };
        public readonly ImageView chevronView = new ImageView(Image.named("Chevron"));

        public bool hasChevron = true;

        public ListCell(bool hasChevron = false): base()
        {
            this.hasChevron = hasChevron;

            label.pen = new Pen(FontDaltalia.regular(14 * Acheron.Units.S), Theme.textBold);
            addSubview(label);
            
            if (hasChevron)
            {
                if (Screen.layoutIsRTL)
                {
                    // Flipping around the center keeps the mirrored chevron in the same place.
                    chevronView.RenderTransformOrigin = new(0.5, 0.5);
                    chevronView.RenderTransform= new Microsoft.UI.Xaml.Media.ScaleTransform
                    {
                        ScaleX = -1
                    };
                }
                addSubview(chevronView);
            }
        }

        public virtual void load(object data) { }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            // Wraps at the cell width less 84.s(), leaving the 20.s() left inset plus room for the
            // chevron on the right.
            var labelSize = label.pen.size(label.text ?? "", this.width - 84.s());
            label.left(20.s(), 0, labelSize.Width, labelSize.Height);
            chevronView.right(-20.s(), 0, 24.s(), 24.s());
        }
    }
}

/*
 * A label-only view in small subtle type; sizeToFit resizes the frame to the text's measured size
 * while keeping its origin, and layout stretches the label over the whole view.
 */
namespace IxvoTia
{
    public class LinkControl: AEView
    {
        public readonly Label label = new Label();

        public LinkControl(string text)
        {
            label.text = text;
            label.pen = new Pen(FontDaltalia.regular(11 * Acheron.Units.S), Theme.textSubtle);
            
            addSubview(label);
        }

        public void sizeToFit()
        {
            var labelSize = label.pen.size(label.text ?? "");
            this.setFrame(this.frame.X, this.frame.Y, labelSize.Width, labelSize.Height);
        }

        public override void layoutSubviews()
        {
            label.topLeft(0, 0, this.width, this.height);
        }
    }
}

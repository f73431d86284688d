/*
 * A list cell shows a wrapped text string and, in selection mode, a circular checkbox to its left.
 * A static helper builds the circle, sets its image and tint from the selected state, and fades it
 * in or out. The cell's two properties call that helper. height() and layoutSubviews() use the
 * same pen and the same row inset, so a row's estimated height matches how its text is laid out.
 */
using System;
using Acheron;
using SkiaSharp;
using Windows.UI;

namespace IxvoTia;


static class MemorySelectCircle
{
    public static ImageView make()
    {
        var circle = new ImageView(ImageDaltalia.daltalia("circle"))
        {
            contentMode = ImageView.ContentMode.scaleAspectFit,
            tintColor = Theme.textBold.alpha(0.3)
        };
        circle.isHidden = true;
        return circle;
    }

    public static void select(ImageView circle, bool selected)
    {
        circle.image = ImageDaltalia.daltalia(selected ? "checkmark.circle.fill" : "circle");
        circle.tintColor = selected ? Theme.checkmarkTint : Theme.textBold.alpha(0.3);
    }

    /// <summary>
    /// A cell with no XamlRoot is not on screen yet, so it jumps straight to the end state.
    /// Otherwise the alpha starts at the opposite value and animates, and the circle is hidden only
    /// after a fade-out finishes.
    /// </summary>
    public static void transition(AEView cell, ImageView circle, bool selecting)
    {
        if (selecting) { circle.isHidden = false; }
        if (cell.XamlRoot is null)
        {
            circle.alpha = selecting ? 1 : 0;
            circle.isHidden = !selecting;
            cell.setNeedsLayout();
            return;
        }
        circle.alpha = selecting ? 0 : 1;
        ViewAnimation.animate(selecting ? 0.16 : 0.14, () =>
        {
            circle.alpha = selecting ? 1 : 0;
            cell.setNeedsLayout();
            cell.layoutIfNeeded();
        }, () =>
        {
            if (!selecting) { circle.isHidden = true; }
        });
    }
}


public class MemoryCell : ListCell
{
    private bool inSelectionMode;
    private bool memorySelected;

    public bool isInSelectionMode
    {
        get => inSelectionMode;
        set
        {
            // Returning early for an unchanged value keeps the transition from restarting.
            if (inSelectionMode == value) return;
            inSelectionMode = value;
            MemorySelectCircle.transition(this, selectCircle, value);
        }
    }
    public bool isMemorySelected
    {
        get => memorySelected;
        set { memorySelected = value; MemorySelectCircle.select(selectCircle, value); }
    }

    public readonly ImageView selectCircle = MemorySelectCircle.make();


    public MemoryCell() : base(false)
    {
        textLabel.numberOfLines = 0;
        this.addSubview(selectCircle);
    }


    private static Pen pen => new Pen(FontDaltalia.regular(13 * Units.S), Theme.textBold, Alignment.left);

    public static double height(string memory, double width)
    {
        // For example, text measuring 17.2 tall rounds up to 18, then the s(22) padding is added
        // and the result never drops below s(46).
        return Math.Max(Math.Ceiling(pen.size(memory, width - 2 * ScreenSettings.rowInset).Height) + Units.s(22), Units.s(46));
    }


    public override void load(object data)
    {
        textLabel.text = (string)data;
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        textLabel.pen = pen;
        // In selection mode the text starts past the circle: 16 inset + 24 circle + 12 gap = 52
        // units, scaled.
        var left = isInSelectionMode ? Units.s(16) + Units.s(24) + Units.s(12) : ScreenSettings.rowInset;
        selectCircle.left(Units.s(16), 0, Units.s(24), Units.s(24));
        // The width always subtracts two row insets, as height() does, so the text wraps as
        // estimated even when its left edge shifts.
        textLabel.left(left, 0, this.width - 2 * ScreenSettings.rowInset, Math.Ceiling(textLabel.textHeight(this.width - 2 * ScreenSettings.rowInset)));
    }
}

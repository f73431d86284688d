/*
 * Extension helpers give desktop controls the app's themed look. Input surfaces use
 * Theme.backControl, and every corner helper ends in applyFixedCorners, which sets cornerRadius.
 * The button, text field and search bar factories build controls with a clear highlight and themed
 * fill, tint, font and corners. TabletLayout returns fixed answers: never a pad, never landscape,
 * and widths are passed back unchanged.
 */
using System;
using Acheron;

namespace IxvoTia;

public static class ViewMitraTheme {
    public static void applyDesktopInputSurface(this Microsoft.UI.Xaml.UIElement view) => view.backgroundColor = Theme.backControl;

    /// <summary>
    /// The radius is capped at s(12): null gives s(12), and a maximum of 4 gives Math.Min(4,
    /// s(12)).
    /// </summary>
    public static void applyCapsuleCorners(this Microsoft.UI.Xaml.UIElement view, double? maximumRadius = null) =>
        view.applyFixedCorners(Math.Min(maximumRadius ?? Units.s(12), Units.s(12)));

    /// <summary>
    /// Same computation as applyCapsuleCorners.
    /// </summary>
    public static void updateCapsuleCornerRadius(this Microsoft.UI.Xaml.UIElement view, double? maximumRadius = null) =>
        view.applyFixedCorners(Math.Min(maximumRadius ?? Units.s(12), Units.s(12)));

    public static void applyFixedCorners(this Microsoft.UI.Xaml.UIElement view, double radius) => view.cornerRadius = radius;
}

public static class AEButtonMitra {
    public static AEButton mitraSystem() => new AEButton { highlightColor = ColorAcheron.clear };
    public static AEButton mitraCustom() => new AEButton { highlightColor = ColorAcheron.clear };
    public static AEButton mitraHomeAction() => mitraCustom();
    public static AEButton mitraGlass(DaltaliaGlassStyle style = DaltaliaGlassStyle.regular) {
        AEButton button = mitraSystem();
        button.fillColor = Theme.backControl;
        button.radius = Units.s(8);
        button.tintColor = Theme.textTitle;
        return button;
    }
}

public static class TextFieldMitra {
    public static TextField mitraInput() {
        TextField field = new TextField(false);
        field.applyDesktopInputSurface();
        // Applied after the surface color, with s(8) corners.
        field.applyFixedCorners(Units.s(8));
        return field;
    }
}

public static class SearchBarMitra {
    /// <summary>
    /// Delegates, so a capsule field and a desktop field look the same.
    /// </summary>
    public static void applyCapsuleField(this SearchBar bar) => bar.applyDesktopField();

    public static void applyDesktopField(this SearchBar bar) {
        bar.fieldColor = Theme.backControl;
        bar.textField.applyFixedCorners(Units.s(10));
        // Font size 13 is multiplied by Units.S.
        bar.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textBold);
        bar.tintColor = Theme.textMonochrome;
        bar.textField.placeholderColor = Theme.textSubtle;
        bar.textField.autocorrection = false;
    }
}

public static class TabletLayout {
    public static bool isPad => false;
    public static bool isLandscape(Microsoft.UI.Xaml.UIElement view) => false;
    public static double chatWidth(double availableWidth) => availableWidth;
    public static double contentWidth(double availableWidth) => availableWidth;
}

/*
 * GlassView gives glass-named factories that here only set a background: the tint when one is
 * given, otherwise Theme.backPopup. glassContainer returns a view with no background applied.
 */
using System.Runtime.CompilerServices;
using Windows.UI;
using Acheron;

namespace IxvoTia;

public class GlassView : AEView {
    public AEView contentView => this;

    public static GlassView glass(DaltaliaGlassStyle style = DaltaliaGlassStyle.regular, bool interactive = false, Color? tint = null) {
        GlassView result = new GlassView();
        result.applyGlass(style, interactive, tint);
        return result;
    }

    public static GlassView glassContainer(double spacing = 0) => new GlassView();

    public void applyGlass(DaltaliaGlassStyle style = DaltaliaGlassStyle.regular, bool interactive = false, Color? tint = null) {
        this.backgroundColor = tint ?? Theme.backPopup;
    }

    public void applyInputSurface() {
        applyGlass();
        // Runs after applyGlass, so Theme.backControl replaces the popup color.
        this.applyDesktopInputSurface();
    }
}

/*
 * Shrinks a pen's font until the text fits the width, but never below minimumScaleFactor.
 */
namespace Acheron;

public static class PenFitting {
    public static Pen fitting(this Pen pen, string text, double width, double minimumScaleFactor) {
        double natural = pen.size(text).Width;
        // Text 200 wide in a width of 150 scales by 0.75.
        return natural <= width || natural <= 0d ? pen : pen.clone(pen.font.withSize(pen.font.size * Math.Max(minimumScaleFactor, width / natural)));
    }
}

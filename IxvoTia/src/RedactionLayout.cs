/*
 * Measures text for redaction drawing, using a black pen only for its metrics: rects gives
 * rectangles for character ranges, and size gives the text's size when wrapped to a width.
 */
using Acheron;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia
{
  public static class RedactionLayout
  {
    public static List<Rect> rects(string text, Font font, Size size, List<(int start, int length)> ranges)
    {
      // No ranges or a non-positive width returns an empty list without measuring.
      if (ranges.Count == 0 || size.Width <= 0) return [];

      return ImageContext.characterRects(
        text,
        new Pen(font, ColorAcheron.black),
        size,
        ranges);
    }

    public static Size size(string text, Font font, double width)
    {
      return ImageContext.textSize(text, new(font, ColorAcheron.black), width);
    }
  }
}

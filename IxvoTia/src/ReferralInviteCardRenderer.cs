/*
 * Draws a square share card in one closure passed to ImageRenderer.render, painting layers back to
 * front so each later fill or text lands over the ones before it. Both images are looked up by
 * name before rendering, and the layer that uses each one is skipped when its lookup returns null.
 * Layout flows down the card: the code pill is centred just below the middle, and the pitch area
 * is derived from the pill's bottom, so moving or resizing the pill also moves and resizes the
 * pitch.
 */
using System;
using Acheron;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

// Builds the invite share card as a 1080×1080 square: a random jitter photo
// (when one is loaded) under a vertical darken→clear→darken scrim, the
// DaltaliaWordmark logo mark, the headline, the user's referral code in a pill,
// a pitch line and a footer. All text sits on a drop shadow so it reads over
// any photo.
public static class ReferralInviteCardRenderer
{
    /// <summary>
    /// Fixed logo width in points; the logo's height follows its image's aspect ratio.
    /// </summary>
    const double markWidth = 300;

    static readonly Color shadowColor = ColorAcheron.alpha(ColorAcheron.black, 0.45);
    static readonly Color cream = ColorAcheron.rgb(0xFCEBDF);

    public static Image render(string code)
    {
        Size size = new(1080, 1080);
        // Random.Shared.Next(1, 7) has an exclusive upper bound, so the name suffix is 1 through
        // 6.
        Image? background = Image.named($"InviteJitter{Random.Shared.Next(1, 7)}");
        Image? wordmark = Image.named("DaltaliaWordmark");

        return ImageRenderer.render(size, context =>
        {
            // An opaque base fill keeps the card solid even when no photo is found.
            context.fill(new Rect(0, 0, size.Width, size.Height), ColorAcheron.rgb(0x1A0500));

            // The photo centred and slightly enlarged (symmetric overflow).
            if (background is not null)
            {
                const double overflow = 1.08;
                // The larger axis ratio makes the photo cover both dimensions, and 1.08 enlarges
                // it further. For example, a 1200×800 photo gives max(0.9, 1.35) × 1.08 = 1.458,
                // so it draws at 1749.6×1166.4, centred with negative offsets that crop equally on
                // each side.
                double coverScale = Math.Max(size.Width / background.size.Width, size.Height / background.size.Height) * overflow;
                double artW = background.size.Width * coverScale, artH = background.size.Height * coverScale;
                context.draw(background, new Rect(
                    (size.Width - artW) / 2,
                    (size.Height - artH) / 2,
                    artW, artH));
            }

            // Legibility scrim — vertical darken→transparent→darken.
            ImageContextTint.fillGradient(context, new Rect(0, 0, size.Width, size.Height), 0,
                new Point(0, 0), new Point(0, size.Height),
                new (float, Color)[]
                {
                    (0.0f, ColorAcheron.alpha(ColorAcheron.black, 0.38)),
                    (0.5f, ColorAcheron.alpha(ColorAcheron.black, 0.10)),
                    (1.0f, ColorAcheron.alpha(ColorAcheron.black, 0.42)),
                });

            // Logo mark centred horizontally, 96pt from the top.
            if (wordmark is not null)
            {
                double markW = markWidth;
                // For example, a 600×200 logo draws at 300×100.
                double markH = markW * wordmark.size.Height / wordmark.size.Width;
                ImageContextShadow.shadow(context, ColorAcheron.alpha(ColorAcheron.black, 0.35), 24, new Point(0, 4), shadowed =>
                    shadowed.draw(wordmark, new Rect((size.Width - markW) / 2, 96, markW, markH)));
            }

            Pen headlinePen = new(FontDaltalia.book(82),
                color: cream,
                alignment: Alignment.center,
                lineSpacing: 6);
            string headline = "Calls handled\nyour way".localized;
            // The headline is measured at the drawn width (the card minus 60pt on each side) and
            // rounded up, so the rect is not a fraction short of the text.
            double headlineH = Math.Ceiling(headlinePen.size(headline, size.Width - 120).Height);
            ImageContextShadow.shadow(context, shadowColor, 18, new Point(0, 4), shadowed =>
                shadowed.draw(headline, new Rect(60, 312, size.Width - 120, headlineH), headlinePen));

            Pen codePen = new(FontDaltalia.medium(66),
                color: cream,
                alignment: Alignment.natural,
                kern: 5);
            Size codeSize = codePen.size(code);
            // The pill gets 75pt of padding on each side of the measured code, and corner radius
            // pillH/2 gives it fully round ends. Its top is (1080 − 138)/2 + 60 = 531, so its
            // Bottom is 669.
            double pillW = codeSize.Width + 150, pillH = 138;
            Rect pillRect = new Rect((size.Width - pillW) / 2, (size.Height - pillH) / 2 + 60, pillW, pillH);
            ImageContextShadow.shadow(context, ColorAcheron.alpha(ColorAcheron.black, 0.35), 36, new Point(0, 10), shadowed =>
                shadowed.fill(pillRect, ColorAcheron.alpha(ColorAcheron.black, 0.42), pillH / 2));
            // The outline is drawn outside the shadow call, so the border casts no shadow.
            context.stroke(pillRect, ColorAcheron.alpha(cream, 0.55), 2.5, pillH / 2);
                // The code is centred in the pill from its measured size, with 2pt of slack added
                // to its width.
                context.draw(code, new Rect(
                    pillRect.X + pillRect.Width / 2 - codeSize.Width / 2,
                    pillRect.Y + pillRect.Height / 2 - codeSize.Height / 2,
                    codeSize.Width + 2, codeSize.Height),
                    codePen);

            string pitch = "Your personal AI assistant for phone calls.".localized;
            // The pitch spans from 44pt below the pill to 140pt above the card bottom. With the
            // pill's Bottom at 669, that is y = 713 and height 940 − 713 = 227.
            Rect pitchRect = new Rect(60, pillRect.Bottom + 44, size.Width - 120, size.Height - 140 - (pillRect.Bottom + 44));
            double pitchSize = 36;
            Pen pitchPen = new(FontDaltalia.regular(pitchSize),
                color: ColorAcheron.alpha(cream, 0.92),
                alignment: Alignment.center);
            // Shrink from 36 down to at most 22 until the pitch fits its rect.
            while (pitchSize > 22 && pitchPen.size(pitch, pitchRect.Width).Height > pitchRect.Height)
            {
                // The pen is rebuilt with each smaller font. At 22 the loop stops even if the text
                // still overflows.
                pitchSize -= 1;
                pitchPen = new(FontDaltalia.regular(pitchSize),
                    color: ColorAcheron.alpha(cream, 0.92),
                    alignment: Alignment.center);
            }
            ImageContextShadow.shadow(context, shadowColor, 18, new Point(0, 4), shadowed =>
                shadowed.draw(pitch, pitchRect, pitchPen));

            const string footer = "getmitra.com";
            Pen footerPen = new(FontDaltalia.regular(38),
                color: ColorAcheron.alpha(cream, 0.8),
                alignment: Alignment.natural,
                kern: 2);
            // The footer is measured unwrapped, then centred with its top 108pt above the bottom
            // edge.
            Size footerSize = footerPen.size(footer);
            ImageContextShadow.shadow(context, shadowColor, 18, new Point(0, 4), shadowed =>
                shadowed.draw(footer, new Rect((size.Width - footerSize.Width) / 2, size.Height - 108, footerSize.Width + 2, footerSize.Height), footerPen));
        });
    }
}

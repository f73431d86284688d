using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace Acheron;

/// A view that draws an image and sizes itself by it like UIKit's image view. Its content
/// mode decides how the image is placed in the view's bounds - filled, fit, filled and
/// clipped, or centered at its own size. A template image is colored with the view's
/// tint, per pixel; the tint's alpha becomes the image's opacity.
public class ImageView : AEView
{
    /// How an image is placed in a view's bounds, named like UIKit's modes.
    public enum ContentMode
    {
        scaleToFill,
        scaleAspectFit,
        scaleAspectFill,
        center,
    }

    private readonly Microsoft.UI.Xaml.Controls.Image element = new() { Stretch = Stretch.Fill };

    public ImageView(Image image = null)
    {
        IsHitTestVisible = false;
        Children.Add(element);
        this.image = image;
    }

    public Image image
    {
        get;
        set
        {
            // Setting the same instance is a no-op, so a repeated assignment neither redraws nor
            // lays out again.
            if (ReferenceEquals(field, value))
                return;
            field = value;
            render();
            // Only centered mode sizes the element by the image, so only there does a new image
            // need layout.
            if (contentMode == ContentMode.center)
                setNeedsLayout();
        }
    }

    /// The view's tint for a template image.
    public Windows.UI.Color? tintColor
    {
        get;
        set
        {
            if (field == value)
                return;
            field = value;
            render();
        }
    }

    public override void recolor(Func<Windows.UI.Color, Windows.UI.Color> resolve) =>
        tintColor = tintColor is { } color ? resolve(color) : tintColor;

    public ContentMode contentMode
    {
        get;
        set
        {
            field = value;
            // Centered maps to Fill because layoutSubviews sizes the element to the image's own
            // size in that mode.
            element.Stretch = value switch
            {
                ContentMode.scaleAspectFit => Stretch.Uniform,
                ContentMode.scaleAspectFill => Stretch.UniformToFill,
                ContentMode.center => Stretch.Fill,
                _ => Stretch.Fill,
            };
            // A new mode may call for another drawing resolution; the image is drawn
            // again only when it does.
            if (drawnPixels() != drawn)
                render();
        }
    }

    private (int width, int height)? drawn;

    /// Applies the image and its tint: a vector image's text with the tint over it, a
    /// raster image with its template pixels recolored.
    private void render()
    {
        drawn = drawnPixels();
        element.Source = image?.source(tintColor, drawn);
        // A worked case: tint alpha 128 gives opacity 128 / 255, about 0.50. A plain image always
        // draws fully opaque.
        element.Opacity = image?.isTemplate == true && tintColor is { } tint ? tint.A / 255.0 : 1;
    }

    /// The URL being loaded, so a superseded load stands down; null while no load is
    /// pending.
    private string loadingURL;

    public void loadImage(
        string url,
        Image placeholder = null,
        Action complete = null)
    {
        Image.loadImage(url,
            loaded =>
            {
                // A cached image arrives synchronously, before willLoad runs, so it also ends any
                // earlier pending load.
                loadingURL = null;
                image = loaded;
                complete?.Invoke();
            },
            () =>
            {
                // willLoad runs for both fresh and coalesced loads, so the latest request always
                // owns loadingURL.
                loadingURL = url;
                image = placeholder;
            },
            loaded =>
            {
                // A newer load has displaced this one.
                if (loadingURL != url)
                    return;
                image = loaded;
                complete?.Invoke();
            });
    }

    /// Stands the view down from a load in progress: its image goes, and the load's result
    /// is ignored when it arrives.
    public void cancelLoadImage()
    {
        loadingURL = null;
        image = null;
    }

    /// Only a centered image sizes its element to the image's own size; in the other modes
    /// the image fills the view's bounds. A change of bounds may call for another drawing
    /// resolution.
    public override void layoutSubviews()
    {
        var natural = contentMode == ContentMode.center;
        ViewAcheron.center(element, 0, 0,
            natural ? image?.size.Width ?? 0 : ViewAcheron.get_width(this),
            natural ? image?.size.Height ?? 0 : ViewAcheron.get_height(this));
        if (drawnPixels() != drawn)
            render();
    }

    /// The image's drawing size in screen pixels at the view's bounds, in its content mode.
    /// A centered image without pixels of its own draws at its size on the screen; the other
    /// modes draw at the scale that fills, fits in, or covers the bounds. Null where the
    /// image's own drawing already serves: a centered image with pixels of its own, or one
    /// whose pixels are drawn at no less than 0.8 of their size.
    private (int width, int height)? drawnPixels()
    {
        // An empty or zero-sized view requests no particular size and uses the image's own
        // drawing.
        if (image is null || ViewAcheron.get_width(this) <= 0 || ViewAcheron.get_height(this) <= 0)
            return null;

        var pixels = Screen.rasterScale;
        if (contentMode == ContentMode.center)
        {
            var natural = image.naturalPixels;
            return natural is not null ? null : ((int)Math.Ceiling(image.size.Width * pixels),
                                                 (int)Math.Ceiling(image.size.Height * pixels));
        }

        // An SVG has no pixels of its own, so its size in points at the screen's scale serves as
        // its dimensions.
        var dimensions = image.naturalPixels ?? new Size(image.size.Width * pixels, image.size.Height * pixels);
        var scale = ViewAcheron.get_width(this) * pixels / dimensions.Width;
        var yScale = ViewAcheron.get_height(this) * pixels / dimensions.Height;
        (scale, yScale) = contentMode switch
        {
            ContentMode.scaleAspectFit => (Math.Min(scale, yScale), Math.Min(scale, yScale)),
            ContentMode.scaleAspectFill => (Math.Max(scale, yScale), Math.Max(scale, yScale)),
            _ => (scale, yScale),
        };
        // A worked case: 400 by 400 pixels fit into 100 by 100 points at scale 2 gives 0.5, so it
        // is drawn at 200 by 200. At 0.8 or more, including any enlargement, the image's own
        // pixels serve. An SVG is always drawn at the computed size.
        return image.naturalPixels is not null && Math.Min(scale, yScale) >= 0.8
            ? null
            : ((int)Math.Ceiling(dimensions.Width * scale), (int)Math.Ceiling(dimensions.Height * yScale));
    }
}

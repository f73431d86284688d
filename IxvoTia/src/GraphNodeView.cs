using Acheron;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System;
using Windows.Foundation;
using Ellipse = Microsoft.UI.Xaml.Shapes.Ellipse;
using Image = Acheron.Image;

namespace IxvoTia;

/// One node in the splash constellation. Gradient body, media fills, custom content, a soft coloured glow, and a
/// staggered fade+scale-in — all compositor-driven. Ported from iOS GraphNodeView.
public class GraphNodeView : AEView
{
    public readonly string nodeId;
    private readonly GraphNode node;
    private readonly Ellipse glow;
    private readonly Ellipse ring = new() { IsHitTestVisible = false };
    private readonly AEView circle = new();
    private readonly AEView innerGradient = new() { IsHitTestVisible = false };
    private readonly ImageView mediaView = new(null) { contentMode = ImageView.ContentMode.scaleAspectFill };
    private readonly ImageView placeholder = new(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
    private readonly ImageView icon = new(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
    private readonly Label label = new(null, null) { numberOfLines = 2 };
    private bool iconFills;

    /// the scene lays out with this (iOS node.width/height — Swift default parameters don't cross into C#)
    public static double nodeWidth(GraphNode node) => Math.Max(node.radius * 2 + Units.s(24), Units.s(72));
    /// <summary>
    /// Circle diameter, a 4-unit gap, then the 28-unit caption, matching the label frame in
    /// layoutSubviews.
    /// </summary>
    public static double nodeHeight(GraphNode node) => node.radius * 2 + Units.s(4) + Units.s(28);

    public GraphNodeView(GraphNode node)
    {
        nodeId = node.id;
        this.node = node;

        // soft glow behind the circle — a plain translucent blob reads as "opacity over the canvas" on dark BG; a
        // radial gradient falling to clear, inside a wider layout frame so it bleeds past the circle
        glow = new Ellipse
        {
            Fill = new RadialGradientBrush
            {
                GradientStops =
                {
                    new GradientStop { Color = node.color.alpha(0.5), Offset = 0.55 },
                    new GradientStop { Color = node.color.alpha(0), Offset = 1 }
                }
            },
            Opacity = 0.71,
            IsHitTestVisible = false
        };
        this.addSubview(glow);

        this.addSubview(circle);
        if (node.imageURL is Uri imageURL)
        {
            // photo nodes lead IN color (iOS .image path): coloured soft ring, a colour field instead of pure black,
            // and a low-alpha photo glyph so a slow network never shows a void
            ring.Stroke = new SolidColorBrush(node.color.alpha(0.6));
            // Index 1 puts the ring above the glow (index 0) and below the circle added after it.
            this.insertSubview(ring, 1);
            circle.backgroundColor = node.color.alpha(0.5);
            placeholder.image = Image.named("Photo")?.withRenderingMode(true);
            placeholder.tintColor = ColorAcheron.white.alpha(0.6);
            circle.addSubview(placeholder);
            circle.addSubview(mediaView);
            ImageLoadingManager.shared.loadImage(imageURL, ImageLoadingManager.Priority.normal, false, showImage);
        }
        else if (node.fileURL is Uri fileURL)
        {
            // attachment nodes — same treatment, type icon until the thumbnail lands
            ring.Stroke = new SolidColorBrush(node.color.alpha(0.6));
            this.insertSubview(ring, 1);
            circle.backgroundColor = node.color.alpha(0.5);
            placeholder.image = Image.named(node.sourceType switch
            {
                "audio" => "Waveform",
                "video" => "Play",
                _ => "Paperclip"
            })?.withRenderingMode(true);
            placeholder.tintColor = ColorAcheron.white.alpha(0.6);
            circle.addSubview(placeholder);
            circle.addSubview(mediaView);
            // Audio has no thumbnail, so its waveform glyph stays. Video goes through the cached
            // path; other files use the attachment loader.
            if (node.sourceType == "video")
                loadVideoThumbnail(fileURL, showThumbnail);
            else if (node.sourceType != "audio")
                AttachmentThumbnailLoader.shared.loadThumbnail(fileURL, null, showThumbnail);
        }
        else
        {
            // Plain nodes use the full node colour, with no translucency.
            circle.backgroundColor = node.color;
            innerGradient.Background = new LinearGradientBrush
            {
                StartPoint = new Point(0.3, 0),
                EndPoint = new Point(0.7, 1),
                GradientStops =
                {
                    new GradientStop { Color = ColorAcheron.white.alpha(0.15), Offset = 0 },
                    new GradientStop { Color = ColorAcheron.clear, Offset = 1 }
                }
            };
            circle.addSubview(innerGradient);
            icon.image = Image.named(node.iconName)?.withRenderingMode(true);
            icon.tintColor = ColorAcheron.white;
            circle.addSubview(icon);
            // website node — swap the placeholder glyph for the site favicon when it lands
            if (node.sourceType == "website" && node.sourceURL is Uri sourceURL)
                loadFavicon(new Uri($"https://www.google.com/s2/favicons?domain={sourceURL.Host}&sz=64"));
        }

        label.text = node.title;
        this.addSubview(label);

        // starts invisible + scaled down so the first arrive waves read as an unveiling, not a reveal of the
        // already-sized node set
        var visual = ElementCompositionPreview.GetElementVisual(this);
        // The node stays hidden at seed size until animateIn runs.
        visual.Opacity = 0;
        visual.Scale = seedScale;
    }

    /// replace the type-icon placeholder with a remote favicon (chip-node parity) — aspect-fill so the canonical
    /// square favicon fills the circle rather than sitting small with the glyph's white tint
    private async void loadFavicon(Uri favicon)
    {
        var image = await ImageLoadOperation.load(favicon);
        // On a failed load the tinted type icon stays.
        if (image == null) return;
        icon.image = image;
        // The tint is cleared so the favicon shows in its own colours rather than as a white
        // silhouette.
        icon.tintColor = null;
        icon.contentMode = ImageView.ContentMode.scaleAspectFill;
        iconFills = true;
        setNeedsLayout();
    }

    /// video thumbnail, cached under the video URL; signed media paths are resolved first
    private static void loadVideoThumbnail(Uri url, Action<Image?> completion)
    {
        // The suffix keeps video thumbnails apart from any other cache entry stored under the same
        // URL.
        var cacheKey = url.AbsoluteUri + "_vidthumb";
        var entry = ImageCache.shared.getEntry(cacheKey);
        if (entry != null) { completion(entry.image); return; }

        // Signed-media links carry the real path in the "path" query value, which is signed before
        // loading. Without that value the URL is loaded as it is.
        if (url.AbsolutePath.EndsWith("/media/sign"))
        {
            var path = System.Web.HttpUtility.ParseQueryString(url.Query)["path"];
            if (path != null)
            {
                DaltaliaAPI.signMediaURL(path, signed =>
                {
                    // If signing fails, completion gets null and the placeholder glyph stays.
                    if (signed == null) completion(null); else loadRaw(signed);
                });
                return;
            }
        }
        loadRaw(url);

        void loadRaw(Uri resolved) => AttachmentThumbnailLoader.shared.loadThumbnail(resolved, new Windows.Foundation.Size(400, 400), thumb =>
        {
            // Only real thumbnails are cached, so a failed load is tried again next time.
            if (thumb != null) ImageCache.shared.setImage(thumb, thumb.size, cacheKey, null);
            completion(thumb);
        });
    }

    public void animateIn(double delay)
    {
        var visual = ElementCompositionPreview.GetElementVisual(this);
        var compositor = visual.Compositor;
        // The pivot comes from the same size formulas the scene lays out with, so the node grows
        // from its own centre even before layout has run.
        visual.CenterPoint = new System.Numerics.Vector3((float)(nodeWidth(node) / 2), (float)(nodeHeight(node) / 2), 0);

        // The first control point's y of 1.56 pushes the curve past 1, so the scale overshoots
        // full size and settles back, which gives the spring look.
        var spring = compositor.CreateCubicBezierEasingFunction(new System.Numerics.Vector2(0.34f, 1.56f), new System.Numerics.Vector2(0.64f, 1.0f));
        // hold the "seed" pose until 'delay' — compositor keyframes don't take per-keyframe delay
        var t = (float)(delay / (delay + 0.55));

        var scaleAnim = compositor.CreateVector3KeyFrameAnimation();
        scaleAnim.InsertKeyFrame(0, seedScale);
        // Added only when t > 0, so there is never a second keyframe at progress 0.
        if (t > 0) scaleAnim.InsertKeyFrame(t, seedScale);
        scaleAnim.InsertKeyFrame(1, System.Numerics.Vector3.One, spring);
        scaleAnim.Duration = TimeSpan.FromSeconds(delay + 0.55);

        var opacityAnim = compositor.CreateScalarKeyFrameAnimation();
        opacityAnim.InsertKeyFrame(0, 0);
        if (t > 0) opacityAnim.InsertKeyFrame(t, 0);
        opacityAnim.InsertKeyFrame(1, 1);
        opacityAnim.Duration = TimeSpan.FromSeconds(delay + 0.55);

        this.startAnimation("Scale", scaleAnim);
        this.startAnimation("Opacity", opacityAnim);
    }

    public void startGlowAnimation()
    {
        pulse(glow, "Scale", 1, 1.15f, 2.2);
        // The glow's brightness swings between 0.57 and 1 on the compositor visual, in step with
        // its scale pulse.
        pulse(glow, "Opacity", 0.57f, 1, 2.2);
    }

    public void startBreathingAnimation()
    {
        pulse(this, "Scale", 1, 1.04f, 2.8);
    }

    public void stopAmbientAnimations()
    {
        // Only the ambient pulses are stopped; animateIn's result stays in place.
        ElementCompositionPreview.GetElementVisual(glow).StopAnimation("Scale");
        ElementCompositionPreview.GetElementVisual(glow).StopAnimation("Opacity");
        ElementCompositionPreview.GetElementVisual(this).StopAnimation("Scale");
    }

    /// repeating ease-in-out pulse on the compositor (GPU thread, no layout work per tick)
    private static void pulse(UIElement view, string property, float from, float to, double duration)
    {
        var visual = ElementCompositionPreview.GetElementVisual(view);
        // The pivot uses the view's current size, so call this after layout to pulse around the
        // centre.
        visual.CenterPoint = new System.Numerics.Vector3((float)(view.width / 2), (float)(view.height / 2), 0);
        var compositor = visual.Compositor;
        var easing = compositor.CreateCubicBezierEasingFunction(new System.Numerics.Vector2(0.42f, 0f), new System.Numerics.Vector2(0.58f, 1f));

        if (property == "Scale")
        {
            var anim = compositor.CreateVector3KeyFrameAnimation();
            anim.InsertKeyFrame(0, new System.Numerics.Vector3(from, from, 1));
            anim.InsertKeyFrame(0.5f, new System.Numerics.Vector3(to, to, 1), easing);
            anim.InsertKeyFrame(1, new System.Numerics.Vector3(from, from, 1), easing);
            // One cycle runs from → to → from, so the period is twice the given duration. The glow
            // gives 4.4 s and breathing gives 5.6 s.
            anim.Duration = TimeSpan.FromSeconds(duration * 2);
            anim.IterationBehavior = AnimationIterationBehavior.Forever;
            view.startAnimation(property, anim);
        }
        else
        {
            var anim = compositor.CreateScalarKeyFrameAnimation();
            anim.InsertKeyFrame(0, from);
            anim.InsertKeyFrame(0.5f, to, easing);
            anim.InsertKeyFrame(1, from, easing);
            anim.Duration = TimeSpan.FromSeconds(duration * 2);
            anim.IterationBehavior = AnimationIterationBehavior.Forever;
            view.startAnimation(property, anim);
        }
    }

    public override void layoutSubviews()
    {
        var diameter = node.radius * 2;
        circle.top(0, 0, diameter, diameter);
        circle.cornerRadius = node.radius;

        // galaxy start disc (iOS): soft glow + translucent ring hugging the circle, node color
        glow.top(0, -Units.s(14), diameter + Units.s(28), diameter + Units.s(28));
        // The ring sits 2 units outside the circle so the stroke hugs it without covering the
        // body.
        ring.top(0, -Units.s(2), diameter + Units.s(4), diameter + Units.s(4));
        ring.StrokeThickness = Units.s(1.5);

        innerGradient.topLeft(0, 0, diameter, diameter);
        innerGradient.cornerRadius = node.radius;

        mediaView.topLeft(0, 0, diameter, diameter);
        mediaView.cornerRadius = node.radius;
        // The glyph spans 1.3 × radius; at radius 30 that is 39 units.
        placeholder.center(0, 0, diameter - node.radius * 0.7, diameter - node.radius * 0.7);

        // The tinted icon spans 1.24 × radius. Once a favicon has loaded, it fills the whole
        // circle and is clipped round.
        icon.center(0, 0, iconFills ? diameter : diameter - node.radius * 0.76,
            iconFills ? diameter : diameter - node.radius * 0.76);
        icon.cornerRadius = iconFills ? node.radius : 0;

        var labelFont = FontDaltalia.medium(10 * Units.S);
        label.pen = new Pen(labelFont, Theme.textBold, Alignment.natural);
        label.top(0, diameter + Units.s(4), this.width, Units.s(28));
    }

    private static readonly System.Numerics.Vector3 seedScale = new(0.3f, 0.3f, 1);

    private void showImage(Image? image)
    {
        if (image == null) return;
        mediaView.image = image;
        placeholder.isHidden = true;
        // With the photo shown, the colour field behind it is no longer needed.
        circle.backgroundColor = ColorAcheron.clear;
    }

    private void showThumbnail(Image? thumb)
    {
        // The thumbnail is applied on the main queue. A null thumbnail leaves the placeholder and
        // colour field as they are.
        DispatchQueue.main.@async(() =>
        {
            if (thumb == null) return;
            mediaView.image = thumb;
            placeholder.isHidden = true;
            circle.backgroundColor = ColorAcheron.clear;
        });
    }
}

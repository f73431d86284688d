using Acheron;

namespace IxvoTia;

/// <summary>
/// The preview area of a card that links to a page: the page's hero image, filling and cropping
/// the area. Until an image arrives the area shows the card's own icon on a quiet background; a
/// load that takes a while adds a spinner (showLoadingIcon), and a load that ends without an
/// image keeps the icon.
/// </summary>
public class MessageCardLinkPreviewView : AEView
{
    private readonly ImageView heroView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
    private readonly ImageView iconView = new() { contentMode = ImageView.ContentMode.scaleAspectFit };
    private readonly SpinnerView spinner = new(SpinnerView.Size.small);
    private bool hasImage;

    public MessageCardLinkPreviewView()
    {
        IsHitTestVisible = false;
        foreach (var view in new AEView[] { iconView, heroView, spinner })
            this.addSubview(view);
        applyColors();
    }

    /// <summary>The card's icon, shown while there is no hero image.</summary>
    public void setFallbackIcon(string icon)
    {
        iconView.image = ImageDaltalia.daltalia(icon) ?? ImageDaltalia.daltalia("link");
        applyColors();
    }

    /// <summary>A new load starts: any earlier image goes and no spinner shows yet.</summary>
    public void beginLoading()
    {
        spinner.stopAnimating();
        if (hasImage) return;
        iconView.isHidden = false;
    }

    public void showLoadingIcon()
    {
        if (hasImage) return;
        spinner.startAnimating();
    }

    public void finishLoadingWithoutImage()
    {
        spinner.stopAnimating();
        load(new MessageCardLinkPreview(null));
    }

    public void load(MessageCardLinkPreview preview)
    {
        hasImage = preview.heroImage != null;
        heroView.image = preview.heroImage;
        heroView.isHidden = !hasImage;
        iconView.isHidden = hasImage;
        if (hasImage) spinner.stopAnimating();
        setNeedsLayout();
    }

    public void applyColors()
    {
        backgroundColor = Theme.backSelect;
        iconView.tintColor = Theme.textSubtle;
        spinner.color = Theme.textSubtle;
    }

    public override void layoutSubviews()
    {
        heroView.topLeft(0, 0, width, height);
        var iconSize = Math.Min(Units.s(40), Math.Min(width, height) / 2);
        iconView.top(0, (height - iconSize) / 2, iconSize, iconSize);
        // The spinner sits under the icon, so both show while a slow load runs.
        spinner.top(0, iconView.bottomEdge + Units.s(8), Units.s(16), Units.s(16));
    }
}

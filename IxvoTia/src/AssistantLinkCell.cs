/*
 * Shows a shared link as a tappable card with a preview image or a one-letter fallback, a title, a
 * site-and-date subtitle and a chevron. Loading sets the text at once, then takes a preview from
 * the shared loader's cache or starts a request, which is cancelled when the cell moves to another
 * URL. When the item title looks like a URL or equals the site name, a non-empty preview title
 * replaces it. The card stays transparent until a preview is committed and fades in only for
 * fetched results.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.UI;

namespace IxvoTia;

internal sealed class AssistantLinkCell : AEView {
  public Action? onSelect;

  private readonly AEView contentView;
  private readonly ImageView previewImageView;
  private readonly Label fallbackLabel;
  private readonly Label titleLabel;
  private readonly Label subtitleLabel;
  private readonly ImageView chevronView;
  private AssistantLinkPreviewLoader.Request? previewRequest;
  private string? representedURL;
  private AssistantLinkPreview? resolvedPreview;
  private bool usesMetadataTitle;
  private bool hasPreviewImage;

  public AssistantLinkCell() {
    contentView = new();
    previewImageView = new() { contentMode = ImageView.ContentMode.scaleAspectFill };
    fallbackLabel = new();
    titleLabel = new() { numberOfLines = 2 };
    subtitleLabel = new();
    chevronView = new(ImageDaltalia.daltalia(Screen.layoutIsRTL ? "chevron.left" : "chevron.right")) {
      contentMode = ImageView.ContentMode.center
    };
    base.Background = null;
    ViewAcheron.addSubview(this, contentView);
    foreach (Microsoft.UI.Xaml.UIElement view in new Microsoft.UI.Xaml.UIElement[] {
      previewImageView, fallbackLabel, titleLabel, subtitleLabel, chevronView
    }) { ViewAcheron.addSubview(contentView, view); }
    ViewAcheron.addAction(contentView, () => onSelect?.Invoke());
    AutomationProperties.SetHelpText(this, StringAcheron.get_localized("Opens link"));
  }

  public void load(AssistantSharedItem item) {
    string website = item.url.IsAbsoluteUri ? item.url.Host.Length > 0
      ? item.url.Host : item.url.Scheme : item.url.OriginalString;
    string cleanWebsite = website.StartsWith("www.",
      StringComparison.OrdinalIgnoreCase) ? website[4..] : website;
    string subtitle = item.createdAt is Date date
      ? $"{cleanWebsite} · {date.format(DateTemplate.bestPattern("MMMdy"))}"
      : cleanWebsite;
    titleLabel.text = item.title;
    subtitleLabel.text = subtitle;
    AutomationProperties.SetName(this, item.title);
    AutomationProperties.SetItemStatus(this, subtitle);
    usesMetadataTitle = looksLikeURL(item.title)
      || string.Equals(item.title, cleanWebsite, StringComparison.CurrentCultureIgnoreCase);

    string key = item.url.OriginalString;
    // For the same URL the text was already refreshed above, so a resolved preview is reapplied to
    // restore its title. An unresolved request keeps running.
    if (representedURL == key) {
      if (resolvedPreview is not null) { commit(resolvedPreview, animated: false); }
      return;
    }
    previewRequest?.cancel();
    previewRequest = null;
    representedURL = key;
    resolvedPreview = null;
    hasPreviewImage = false;
    previewImageView.image = null;
    // The fallback letter comes from the site, or from the title when the site is empty. An empty
    // source leaves the label empty.
    string first = cleanWebsite.Length == 0 ? item.title : cleanWebsite;
    fallbackLabel.text = first[..Math.Min(1, first.Length)].ToUpper(Localization.locale);
    ViewAcheron.set_isHidden(fallbackLabel, false);
    ViewAcheron.set_alpha(contentView, 0);
    if (AssistantLinkPreviewLoader.shared
      .cachedPreview(item.url) is AssistantLinkPreview cachedPreview) {
      commit(cachedPreview, animated: false);
      return;
    }
    previewRequest = AssistantLinkPreviewLoader.shared.load(item.url, (loadedKey, preview) => {
      // Results for a URL this cell no longer shows are ignored, since the cell may have been
      // reused.
      if (representedURL != loadedKey) { return; }
      previewRequest = null;
      commit(preview, animated: true);
    });
  }

  private void commit(AssistantLinkPreview preview, bool animated) {
    resolvedPreview = preview;
    if (usesMetadataTitle && preview.title is { Length: > 0 } title) {
      titleLabel.text = title;
      AutomationProperties.SetName(this, title);
    }
    hasPreviewImage = preview.image is not null;
    previewImageView.image = preview.image;
    ViewAcheron.set_isHidden(fallbackLabel, hasPreviewImage);
    setNeedsLayout();
    // Without a XamlRoot the view is not in a visual tree, so it becomes opaque at once instead of
    // tweening.
    if (!animated || XamlRoot is null) { ViewAcheron.set_alpha(contentView, 1); return; }
    Tween.run(0.16, t => ViewAcheron.set_alpha(contentView, t));
  }

  private static bool looksLikeURL(string value) {
    string text = value.Trim();
    return text.Contains("://", StringComparison.Ordinal)
      || text.StartsWith("www.", StringComparison.OrdinalIgnoreCase)
      || (!text.Contains(' ') && text.Contains('.'));
  }

  public override void layoutSubviews() {
    ViewAcheron.topLeft(contentView, Units.s(16), 0, ViewAcheron.get_width(this) - Units.s(32), Units.s(92));
    ViewAcheron.set_backgroundColor(contentView, Theme.backControl);
    ViewAcheron.set_cornerRadius(contentView, Units.s(18));
    ViewAcheron.set_backgroundColor(previewImageView, hasPreviewImage ? ColorAcheron.clear : Theme.backSelect);
    fallbackLabel.pen = new Pen(FontDaltalia.medium(25 * Units.S), ColorMitra.mitraAccent, Alignment.center);
    titleLabel.pen = new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.left);
    subtitleLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.left);
    chevronView.tintColor = Theme.textSubtle;
    ViewAcheron.left(previewImageView, Units.s(10), 0, Units.s(72), Units.s(72));
    ViewAcheron.set_cornerRadius(previewImageView, Units.s(12));
    ViewAcheron.left(fallbackLabel, Units.s(10), 0, Units.s(72), Units.s(72));
    ViewAcheron.right(chevronView, -Units.s(16), 0, Units.s(14), Units.s(20));
    // The text column starts past the 72-unit image at 10 + 72 + 12 = 94 and leaves 54 units at
    // the right for the chevron.
    ViewAcheron.topLeft(titleLabel, Units.s(94), Units.s(13),
      ViewAcheron.get_width(contentView) - Units.s(94) - Units.s(54), Units.s(42));
    ViewAcheron.topLeft(subtitleLabel, Units.s(94), Units.s(62),
      ViewAcheron.get_width(contentView) - Units.s(94) - Units.s(54), Units.s(18));
  }
}

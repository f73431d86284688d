/*
 * Shows a titled audio attachment. The title is refreshed on every load, but the player is rebuilt
 * only when the item's URL string changes. The player is configured once the attachment URL
 * resolves on the main queue.
 */
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace IxvoTia;

internal sealed class AssistantAudioCell : AEView {
  private readonly Label titleLabel = new();
  private AttachmentAudioCardView? audioView;
  private string? representedURL;

  public AssistantAudioCell() {
    base.Background = null;
    ViewAcheron.addSubview(this, titleLabel);
  }

  public void load(AssistantSharedItem item) {
    titleLabel.text = item.title;
    AutomationProperties.SetName(titleLabel, item.title);
    string key = item.url.OriginalString;
    // Reloading the same URL keeps the existing player and its playback, so only the title
    // changes.
    if (representedURL == key) { return; }
    representedURL = key;
    if (audioView is not null) { ViewAcheron.removeFromSuperview(audioView); }
    AttachmentAudioCardView player = new(key);
    audioView = player;
    ViewAcheron.addSubview(this, player);
    setNeedsLayout();
    Attachment.resolveURL(key, url => DispatchQueue.main.@async(() => {
      // Drops a late resolution if the cell was meanwhile loaded with another URL or its player
      // was replaced.
      if (representedURL != key || !ReferenceEquals(audioView, player)) { return; }
      player.configure(url);
    }));
  }

  public override void layoutSubviews() {
    titleLabel.pen = new Pen(
      FontDaltalia.medium(14 * Units.S),
      Theme.textTitle,
      Alignment.left
    );
    ViewAcheron.topLeft(titleLabel, Units.s(20), 0, ViewAcheron.get_width(this) - Units.s(40), Units.s(20));
    if (audioView is null) { return; }
    ViewAcheron.topLeft(audioView, Units.s(16), Units.s(28), ViewAcheron.get_width(this) - Units.s(32), Units.s(64));
  }
}

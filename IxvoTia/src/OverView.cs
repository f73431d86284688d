/*
 * Shows a call's title above a row of options, and turns taps on avatar images in a separately
 * assigned UnderView into a phone-key callback. The constructor picks the options once from the
 * call's status. load fills in the title, and layoutSubviews sets the font and places both
 * subviews. Taps do nothing until the owner sets underView, and onAvatarTapped gets a key only
 * when a tap hits an avatar with a non-empty key.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Windows.UI;

namespace IxvoTia
{
  public class OverView: AEView
  {
    public readonly Label titleLabel;
    public readonly RadioControl radioControl;
    public Action<string>? onAvatarTapped;
    public UnderView? underView;

    public OverView(CallDelegate call)
    {
      titleLabel = new(null) { numberOfLines = 2 };

      // A scheduled call gets Task and Details, an active call gets Transcript and Details, and
      // any other call gets Summary first, then Transcript and Details.
      if (call.call_status == "scheduled")
        radioControl = new(["Task".localized, "Details".localized]);
      else if (Call.isActive(call))
        radioControl = new(["Transcript".localized, "Details".localized]);
      else
        radioControl = new(["Summary".localized, "Transcript".localized, "Details".localized]);

      backgroundColor = ColorAcheron.clear;
      addSubview(titleLabel);
      addSubview(radioControl);

      Tapped += (_, e) =>
      {
        if (underView == null) return;

        // The position is measured in underView's coordinates so it can be compared directly with
        // its image views' frames.
        handleTap(e.GetPosition(underView));
      };
    }

    private void handleTap(Windows.Foundation.Point point)
    {
      if (underView == null) return;

      // The main image is index 0 and the participant images follow, so these indices must line up
      // with avatarPhoneKeys.
      var imageViews = new List<ImageView> { underView.imageView };
      imageViews.AddRange(underView.participantImageViews);

      int? closestIndex = null;
      double minDistance = double.MaxValue;

      for (int i = 0; i < imageViews.Count; i++)
      {
        var frame = imageViews[i].frame;
        var center = new Windows.Foundation.Point(frame.X + frame.Width / 2, frame.Y + frame.Height / 2);
        var dx = point.X - center.X;
        var dy = point.Y - center.Y;
        var distance = Math.Sqrt(dx * dx + dy * dy);

        // A hit is a point within half the frame width of the frame's center, and when hits
        // overlap the nearest center wins; for a 40-wide frame at (0,0), a tap at (30,20) is 10
        // from (20,20) and hits.
        if (distance <= frame.Width / 2 && distance < minDistance)
        {
          minDistance = distance;
          closestIndex = i;
        }
      }

      if (closestIndex == null) return;
      // An index past the end of the keys, or an empty key, ends the tap without a callback.
      if (closestIndex.Value >= underView.avatarPhoneKeys.Count) return;
      if (underView.avatarPhoneKeys[closestIndex.Value].Length == 0) return;

      onAvatarTapped?.Invoke(underView.avatarPhoneKeys[closestIndex.Value]);
    }

    public void load(CallDelegate call)
    {
      // A missing or empty title shows blank for a scheduled call and "--" for any other call.
      if (call.title is { Length: > 0 } title)
        titleLabel.text = title;
      else if (call.call_status == "scheduled")
        titleLabel.text = "";
      else
        titleLabel.text = "--";
    }

    public override void layoutSubviews()
    {
      titleLabel.pen = new(FontDaltalia.medium(15 * Units.S), Theme.textTitle);

      titleLabel.top(0, Units.s(184), width - Units.s(32), Units.s(38));
      radioControl.bottom(0, Units.s(-8), width - Units.s(24), Units.s(28));
    }
  }
}

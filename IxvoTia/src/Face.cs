/*
 * Face and Card make up a dismissible card in a list. The CardZone extensions give isDismissible
 * (true for every zone listed in the switch, false for any other) and isScheduled (true only for
 * the three scheduled zones). Face is a view with virtual members that a subclass overrides to
 * give its height, zone, relevance, identity, loading and coloring. Card puts one Face in a
 * rounded bubble with a dismiss button and colors them when it is built and again on each theme
 * change. It passes taps to onDismiss with a half-second guard.
 */
using System.Runtime.CompilerServices;
using Acheron;

namespace IxvoTia;

public static class CardZoneMitra {
    extension(CardZone zone) {
        public bool isDismissible => zone switch {
            CardZone.permanent => true,
            CardZone.pinned => true,
            CardZone.scheduledPast => true,
            CardZone.scheduledNow => true,
            CardZone.scheduledFuture => true,
            CardZone.assistant or CardZone.server or CardZone.setup or CardZone.desktop or CardZone.referral or CardZone.review => true,
            _ => false
        };

        public bool isScheduled => zone switch {
            CardZone.scheduledPast => true,
            CardZone.scheduledNow => true,
            CardZone.scheduledFuture => true,
            _ => false
        };
    }
}

public class Face : AEView {
    public double cardWidth = Screen.width;
    public virtual double faceHeight => Units.s(80);
    public virtual CardZone zone => CardZone.permanent;
    public virtual bool isRelevant => true;
    /// <summary>
    /// Defaults to the runtime type name, so two instances of the same subclass share an identity
    /// unless it is overridden.
    /// </summary>
    public virtual string identity => GetType().Name;

    public virtual void load() { }

    public virtual void colorSubviews() { }
}

public class Card : DMTableViewCell {
    public readonly Face face;
    /// <summary>
    /// The face height plus s(11); layoutSubviews places the bubble s(5) from the top, and the rest
    /// of that extra space stays below the bubble.
    /// </summary>
    public double cardHeight => face.faceHeight + Units.s(11);
    public readonly AEView bubbleView = new AEView();
    private readonly AEButton dismissButton = AEButtonMitra.mitraSystem();

    public Card(Face face) {
        this.face = face;
        this.backgroundColor = ColorAcheron.clear;
        this.addSubview(bubbleView);
        bubbleView.addSubview(face);
        // Decided once, from the zone the face reports at construction.
        dismissButton.isHidden = !face.zone.isDismissible;
        dismissButton.image = ImageDaltalia.daltalia("xmark")?.withRenderingMode(true);
        dismissButton.addAction(dismissTapped);
        bubbleView.addSubview(dismissButton);
        colorSubviews();
        // Recolors bubble, button and face whenever the theme changes, so the Theme colors they
        // read stay current.
        ActualThemeChanged += (_, _) => colorSubviews();
    }

    public void colorSubviews() {
        // DocketFace, including any subclass, gets a clear bubble with a clear border, so only the
        // face's own drawing shows.
        bubbleView.backgroundColor = face is DocketFace ? ColorAcheron.clear : Theme.backControl;
        bubbleView.borderColor = face is DocketFace ? ColorAcheron.clear : Theme.separator;
        dismissButton.fillColor = Theme.backControl;
        dismissButton.tintColor = Theme.textSubtle;
        face.colorSubviews();
    }

    /// <summary>
    /// Static, so the guard is shared by every card: after an accepted tap on one card, a tap on
    /// another card within the window is also ignored.
    /// </summary>
    private static Acheron.Date lastDismissTime = Acheron.Date.distantPast;
    public Action? onDismiss;
    private void dismissTapped() {
        // An accepted tap at t=0 makes a tap at t=0.4 return early, and that tap does not move the
        // timestamp. A tap at t=0.6 is accepted.
        if (Acheron.Date.now.timeIntervalSince(lastDismissTime) <= 0.5) return;
        lastDismissTime = Acheron.Date.now;
        onDismiss?.Invoke();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        // Inset s(16) on each side (width minus s(32)) and s(5) from the top, with the face's
        // height.
        bubbleView.topLeft(Units.s(16), Units.s(5), this.width - Units.s(32), face.faceHeight);
        bubbleView.borderWidth = Units.s(0.5);
        bubbleView.applyFixedCorners(Units.s(10));
        // Runs after the bubble's frame is set, so the face fills the bubble's current size.
        face.topLeft(0, 0, bubbleView.width, bubbleView.height);
        dismissButton.topRight(-Units.s(10), Units.s(10), Units.s(24), Units.s(24));
        dismissButton.imageSize = Units.s(16);
        dismissButton.radius = -1;
    }
}

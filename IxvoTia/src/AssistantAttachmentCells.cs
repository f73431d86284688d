/*
 * Two card-style rows for an assistant's shared-items list: one shows a document with a thumbnail,
 * title and subtitle, the other a scheduled task with an icon, a title of up to two lines and a
 * due-date and recurrence summary. Each cell puts its subviews inside an inset, rounded content
 * view, and tapping that view calls onSelect. load fills the text and accessibility properties
 * from the model. layoutSubviews reapplies colours, fonts and frames on every pass, with sizes
 * scaled through Units.s. The document cell loads its thumbnail asynchronously and ignores results
 * that arrive after it has been given a different URL.
 */
using System;
using System.Collections.Generic;
using Acheron;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

internal sealed class AssistantDocumentCell : AEView
{
    /// <summary>
    /// Called when the content view is tapped; while null, taps do nothing.
    /// </summary>
    public Action onSelect;

    private readonly AEView contentView = new AEView();
    private readonly ImageView previewImageView = new ImageView(null)
    {
        contentMode = ImageView.ContentMode.scaleAspectFill
    };
    private readonly Label titleLabel = new Label(null, null);
    private readonly Label subtitleLabel = new Label(null, null);
    /// <summary>
    /// The chevron direction is fixed at construction: it points left when Screen.layoutIsRTL is
    /// true and right otherwise.
    /// </summary>
    private readonly ImageView chevronView = new ImageView(ImageDaltalia.daltalia(Screen.layoutIsRTL ? "chevron.left" : "chevron.right"))
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };
    /// <summary>
    /// URL of the item last loaded. load compares against it to decide whether to refetch the
    /// thumbnail, and the callback compares against it to drop stale results.
    /// </summary>
    private string urlString = "";

    public AssistantDocumentCell()
    {
        this.Background = null;
        this.addSubview(this.contentView);

        foreach (UIElement item in new UIElement[] { this.previewImageView, this.titleLabel, this.subtitleLabel, this.chevronView })
            this.contentView.addSubview(item);

        // The action is attached to the content view, not the cell, so only the inset card
        // responds to taps and the 16-unit side margins do not.
        this.contentView.addAction(() => this.onSelect?.Invoke());
    }

    public void load(AssistantSharedItem item)
    {
        // changed is computed before the field is overwritten. Text and accessibility are
        // refreshed on every call, but the thumbnail is replaced only when the URL differs, so
        // reloading the same item keeps the current image.
        bool changed = this.urlString != item.url.OriginalString;
        this.urlString = item.url.OriginalString;
        this.titleLabel.text = item.title;
        // An empty subtitle falls back to the localized "File". The subtitle must not be null,
        // because Length is read.
        this.subtitleLabel.text = item.subtitle.Length == 0 ? StringAcheron.get_localized("File") : item.subtitle;
        AutomationProperties.SetName(this, item.title);
        // The item status reads the label text after the fallback, so it matches what is
        // displayed.
        AutomationProperties.SetItemStatus(this, this.subtitleLabel.text);

        if (!changed)
            return;

        // A placeholder matching the file extension is shown at once, so a reused cell never keeps
        // the previous document's preview while the new one loads.
        this.previewImageView.image = AttachmentPlaceholder.image(AttachmentKindMitra.extractExtension(this.urlString), new Windows.Foundation.Size(Units.s(96.0), Units.s(96.0)));
        // The URL is captured for the callback. If the cell is reloaded from a.pdf to b.pdf before
        // a.pdf's thumbnail arrives, urlString no longer equals requested and the image is
        // dropped. A null image leaves the placeholder in place.
        string requested = this.urlString;
        AttachmentThumbnailLoader.shared.loadThumbnail(item.url, new Windows.Foundation.Size(Units.s(96.0), Units.s(96.0)), delegate (Image image)
        {
            if (this.urlString != requested || image == null)
                return;

            this.previewImageView.image = image;
        });
    }

    public override void layoutSubviews()
    {
        double side = Units.s(10.0);
        double mediaSide = Units.s(58.0);
        this.contentView.topLeft(Units.s(16.0), 0.0, this.width - Units.s(32.0), Units.s(78.0));
        this.contentView.backgroundColor = Theme.backControl;
        this.contentView.cornerRadius = Units.s(18.0);

        this.titleLabel.pen = new Pen(FontDaltalia.medium(16.0 * Units.S), new System.Nullable<Windows.UI.Color>(Theme.textTitle), Alignment.left);
        this.subtitleLabel.pen = new Pen(FontDaltalia.regular(13.0 * Units.S), new System.Nullable<Windows.UI.Color>(Theme.textSubtle), Alignment.left);
        this.chevronView.tintColor = Theme.textSubtle;

        this.previewImageView.left(side, 0.0, mediaSide, mediaSide);
        this.previewImageView.cornerRadius = Units.s(12.0);
        this.chevronView.right(-Units.s(16.0), 0.0, Units.s(14.0), Units.s(20.0));

        // The text column starts at s(80) and leaves s(54) on the right for the chevron. A content
        // view of width W therefore gives the labels a width of W minus s(134).
        this.titleLabel.topLeft(Units.s(80.0), Units.s(17.0), this.contentView.width - Units.s(80.0) - Units.s(54.0), Units.s(20.0));
        this.subtitleLabel.topLeft(Units.s(80.0), Units.s(42.0), this.contentView.width - Units.s(80.0) - Units.s(54.0), Units.s(18.0));
    }
}

internal sealed class AssistantTaskCell : AEView
{
    public Action onSelect;

    private readonly AEView contentView = new AEView();
    private readonly AEView iconBackView = new AEView();
    private readonly ImageView iconView = new ImageView(null)
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };
    /// <summary>
    /// The title may wrap to two lines; layoutSubviews caps its height at s(42).
    /// </summary>
    private readonly Label titleLabel = new Label(null, null)
    {
        numberOfLines = 2
    };
    private readonly Label subtitleLabel = new Label(null, null);
    private readonly ImageView chevronView = new ImageView(ImageDaltalia.daltalia(Screen.layoutIsRTL ? "chevron.left" : "chevron.right"))
    {
        contentMode = ImageView.ContentMode.scaleAspectFit
    };

    public AssistantTaskCell()
    {
        this.Background = null;
        this.addSubview(this.contentView);
        foreach (UIElement item in new UIElement[] { this.iconBackView, this.iconView, this.titleLabel, this.subtitleLabel, this.chevronView })
            this.contentView.addSubview(item);
        this.contentView.addAction(() => this.onSelect?.Invoke());
    }

    public void load(Schedule task)
    {
        this.iconView.image = ImageDaltalia.daltalia("Target");
        this.titleLabel.text = task.taskTitle;
        // The subtitle joins whichever parts exist with " · ". With both parts it reads "relative
        // day, time · recurrence"; with neither it is empty.
        List<string> parts = new List<string>();
        Date? dueAt = task.raw.dueAt;
        if (dueAt.HasValue)
        {
            Date due = dueAt.GetValueOrDefault();
            parts.Add(DateDaltalia.relativeDay(due, false) + ", " + due.shortTime);
        }
        if (!string.IsNullOrEmpty(task.recurrence_pattern))
            parts.Add(RRuleFormatter.friendlyRecurrencePattern(task.recurrence_pattern));
        this.subtitleLabel.text = string.Join(" · ", parts);

        AutomationProperties.SetName(this, this.titleLabel.text);
        AutomationProperties.SetItemStatus(this, this.subtitleLabel.text);
        // Layout is requested because the title height, and with it the vertical centring, depends
        // on the new text.
        this.setNeedsLayout();
    }

    public override void layoutSubviews()
    {
        double height = Units.s(84.0);
        double titleLeft = Units.s(74.0);
        this.contentView.topLeft(Units.s(16.0), 0.0, this.width - Units.s(32.0), height);
        this.contentView.backgroundColor = Theme.backControl;
        this.contentView.cornerRadius = Units.s(18.0);

        this.titleLabel.pen = new Pen(FontDaltalia.medium(16.0 * Units.S), new System.Nullable<Windows.UI.Color>(Theme.textTitle), Alignment.left);
        this.subtitleLabel.pen = new Pen(FontDaltalia.regular(13.0 * Units.S), new System.Nullable<Windows.UI.Color>(Theme.textSubtle), Alignment.left);
        this.chevronView.tintColor = Theme.textSubtle;
        this.iconView.tintColor = Theme.textTitle;
        this.iconBackView.backgroundColor = Theme.backMain;

        this.iconBackView.left(Units.s(14.0), 0.0, Units.s(46.0), Units.s(46.0));
        this.iconBackView.cornerRadius = Units.s(12.0);
        this.iconView.left(Units.s(25.0), 0.0, Units.s(24.0), Units.s(24.0));
        this.chevronView.right(-Units.s(16.0), 0.0, Units.s(14.0), Units.s(20.0));

        double titleWidth = this.contentView.width - titleLeft - Units.s(46.0);
        // The measured title is capped at s(42), then the title, a s(4) gap and the s(18) subtitle
        // are centred together in the s(84) card. Where Units.s(x) equals x, a 20-high title gives
        // a 42-high block starting at (84-42)/2 = 21.
        double titleHeight = Math.Min(this.titleLabel.textHeight(titleWidth), Units.s(42.0));
        double subtitleHeight = Units.s(18.0);
        double rowHeight = titleHeight + Units.s(4.0) + subtitleHeight;
        double top = (height - rowHeight) / 2.0;
        this.titleLabel.topLeft(titleLeft, top, titleWidth, titleHeight);
        this.subtitleLabel.topLeft(titleLeft, top + titleHeight + Units.s(4.0), titleWidth, subtitleHeight);
    }
}

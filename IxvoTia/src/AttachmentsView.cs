/*
 * Shows a horizontally scrolling strip of attachment chips, each with a thumbnail, a file name, a
 * remove button and an overlay for its upload state. AttachmentsView owns the attachment list and
 * a dictionary of cells keyed by attachment id. On every list change, reload drops cells whose id
 * has gone, creates cells for new ids and calls load again only on entries that changed. Each cell
 * subscribes to the shared upload-state flow and restyles itself whenever its attachment's state
 * changes. Pressing a cell's remove button only reports the attachment through
 * onAttachmentRemoved; the list itself changes only through setAttachments, addAttachment or
 * clearAllAttachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace IxvoTia;

public class AttachmentCell: AEView
{
    readonly ImageView imageView;
    readonly Label label;
    readonly AEView removeGlass;
    readonly AEButton removeButton;
    readonly ColorView dimmerView;
    readonly SpinnerView spinnerView;
    readonly ImageView errorIconView;
    public Action? onRemove;
    public ChatAttachment chatAttachment { get; private set; }
    Scope uploadScope;
    Uri? thumbRequestURL;
    (double contentAlpha, bool dimmerHidden, bool isUploading, bool isFailed)? appliedLook;

    public AttachmentCell()
    {
        imageView = new ImageView(null)
        {
            contentMode = ImageView.ContentMode.scaleAspectFill
        };

        // Text is set in load and the pen in layoutSubviews.
        label = new Label(null!, null!);

        removeGlass = new AEView();

        removeButton = AEButtonMitra.mitraCustom();

        dimmerView = new ColorView(ColorAcheron.black.alpha(0.35));

        spinnerView = new SpinnerView(SpinnerView.Size.medium)
        {
            color = ColorAcheron.white,
            hidesWhenStopped = true,
        };

        errorIconView = new ImageView(ImageDaltalia.daltalia("exclamationmark.triangle.fill"))
        {
            contentMode = ImageView.ContentMode.center,
            tintColor = ColorAcheron.rgb(0xff3b30)
        };

        uploadScope = new Scope();

        backgroundColor = Theme.filePillBackground;

        addSubview(imageView);
        addSubview(label);
        // The overlays sit above the image and label but ignore hit testing, so clicks reach the
        // remove button, which is added last inside removeGlass.
        dimmerView.isHidden = true;
        dimmerView.IsHitTestVisible = false;
        addSubview(dimmerView);
        spinnerView.IsHitTestVisible = false;
        addSubview(spinnerView);
        errorIconView.isHidden = true;
        errorIconView.IsHitTestVisible = false;
        addSubview(errorIconView);
        addSubview(removeGlass);
    
        AutomationProperties.SetName(removeButton, "Remove".localized);
        removeButton.image = ImageDaltalia.daltalia("xmark");
        removeButton.tintColor = Theme.textTitle;
        removeButton.addAction(() => { onRemove?.Invoke(); });
        removeGlass.addSubview(removeButton);
    }
   
    public void load(ChatAttachment attachment)
    {
        chatAttachment = attachment;
        // Clears any pending thumbnail request, so a callback for an attachment this cell showed
        // earlier is ignored.
        thumbRequestURL = null;
        imageView.tintColor = ColorAcheron.rgb(0x8e8e93); //fallback for things like svgs and PDFs
        imageView.contentMode = ImageView.ContentMode.scaleAspectFit; //Default is aspectFit because fallback images are usually wide. 
        // Shows the current state at once, without animation, before any flow update arrives.
        applyUploadState(Observers.attachments.getUploadState(attachment), animated: false);
        
        // Cancelling the old scope ends the subscription made for the previous attachment before a
        // new one is made.
        uploadScope.cancel();
        uploadScope = new Scope();
        Observers.attachments.uploadStatesFlow.sink(uploadScope, this, (chip, states) =>
        {
            // Reads chip.chatAttachment when each update arrives, so it tracks whatever attachment
            // the cell shows then; an id missing from the map counts as notStarted, which gets the
            // uploading look.
            chip.applyUploadState(states.GetValueOrDefault(chip.chatAttachment.id) ?? UploadState.notStarted, animated: true);
        });

        var pickerSize = new Size(180.s(), 180.s());
        // For a URL ending in "clip.mov", GetExtension gives ".mov" and the trim leaves "mov",
        // which the placeholder is built from.
        var ext = Path.GetExtension(attachment.url.LocalPath).TrimStart('.');
        switch (attachment.type)
        {
            case ChatAttachment.AttachmentType.image:
                imageView.image = attachment.previewImage;
                if (attachment.previewImage == null) {
                    loadLocalImage(attachment);
                }
                break;
            case ChatAttachment.AttachmentType.video:
                imageView.image = attachment.previewImage ?? AttachmentPlaceholder.image(ext, pickerSize);
                requestThumbnail(attachment);
                break;
            default:
                imageView.image = AttachmentPlaceholder.image(ext, pickerSize);
                break;
        }
    
        label.text = attachment.fileName;
        AutomationProperties.SetItemStatus(removeButton, attachment.fileName);
        this.setNeedsLayout();
    }

    /// <summary>
    /// Runs as fire and forget. Any failure from reading or decoding leaves the current image in
    /// place.
    /// </summary>
    async void loadLocalImage(ChatAttachment attachment)
    {
        Acheron.Image? img;
        try
        {
            img = await Acheron.Image.decode(await File.ReadAllBytesAsync(attachment.url.LocalPath));
        }
        catch (Exception)
        {
            return;
        }
        // Cells are reused, so the decoded image is used only if the cell still shows the same id
        // and URL once the read and decode finish.
        if (chatAttachment.id == attachment.id && chatAttachment.url == attachment.url)
        {
            imageView.image = img;
        }
    }

    void requestThumbnail(ChatAttachment attachment)
    {
        var requestedURL = attachment.url;
        thumbRequestURL = requestedURL;
        AttachmentThumbnailLoader.shared.loadThumbnail(requestedURL, new Size(180.s(), 180.s()), thumb =>
        {
            // The field is compared with the URL captured at request time; a later load changes or
            // clears it, so a late callback can't overwrite a newer image, and a null thumbnail
            // keeps the placeholder.
            if (thumbRequestURL != requestedURL || thumb == null) return;
            imageView.image = thumb;
        });
    }

    void applyUploadState(UploadState state, bool animated)
    {
        double contentAlpha;
        bool dimmerHidden, isUploading, isFailed;
        // Completed gives full opacity and no dimmer; Failed gives 0.3 opacity, the dimmer and the
        // error icon; any other state, notStarted included, gives 0.4 opacity, the dimmer and the
        // spinner.
        switch (state)
        {
            case UploadState.Completed:
                (contentAlpha, dimmerHidden, isUploading, isFailed) = (1.0, true, false, false);
                break;
            case UploadState.Failed:
                (contentAlpha, dimmerHidden, isUploading, isFailed) = (0.3, false, false, true);
                break;
            default:
                (contentAlpha, dimmerHidden, isUploading, isFailed) = (0.4, false, true, false);
                break;
        }
        var look = (contentAlpha, dimmerHidden, isUploading, isFailed);
        if (appliedLook.HasValue && appliedLook.Value.contentAlpha == contentAlpha && appliedLook.Value.dimmerHidden == dimmerHidden
                                && appliedLook.Value.isUploading == isUploading && appliedLook.Value.isFailed == isFailed) {
            return;
        }
        appliedLook = look;

        if (isUploading) spinnerView.startAnimating(); else spinnerView.stopAnimating();
        errorIconView.isHidden = !isFailed;
        void apply()
        {
            imageView.alpha = contentAlpha;
            label.alpha = contentAlpha;
            dimmerView.alpha = dimmerHidden ? 0.0 : 1.0;
        }

        if (animated)
        {
            // The dimmer is unhidden before its alpha animates so the fade can be seen; the
            // completion hides it again when the target look has no dimmer.
            dimmerView.isHidden = false;
            ViewAnimation.animate(0.2, apply, () => dimmerView.isHidden = dimmerHidden);
        }
        else
        {
            apply();
            dimmerView.isHidden = dimmerHidden;
        }
    }

    public override void layoutSubviews()
    {
        cornerRadius = 10.s();
        // Layout inside a cell: a 30-unit thumbnail at x 8, the name at x 48 with width - 82
        // units, the remove control at the trailing edge, and all three overlays covering the
        // whole cell.
        imageView.left(8.s(), 0, 30.s(), 30.s()); imageView.cornerRadius = 10.s();
        label.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textTitle);
        label.left(48.s(), 0, width - 82.s(), 22.s());
        removeGlass.right(-4.s(), 0, 28.s(), 28.s());
        removeButton.topLeft(0, 0, removeGlass.width, removeGlass.height);
        removeButton.imageSize = 11.s();
        dimmerView.topLeft(0, 0, width, height); dimmerView.cornerRadius = 10.s();
        spinnerView.topLeft(0, 0, width, height);
        spinnerView.lineWidth = 2.5.s();
        errorIconView.topLeft(0, 0, width, height);
    }
}

public class AttachmentsView: AEView
{
    public Action<List<ChatAttachment>>? onAttachmentsChanged;
    public Action<ChatAttachment>? onAttachmentRemoved;
    /// <summary>
    /// Private copy of the caller's list; cells holds exactly one cell per distinct id in it.
    /// </summary>
    private List<ChatAttachment> attachments;

    readonly ScrollViewer scroller;
    readonly AEView strip;
    readonly Dictionary<string, AttachmentCell> cells;

    public static double stripHeight => Screen.s(52);

    public AttachmentsView()
    {
        attachments = [];

        scroller = new ScrollViewer
        {
            HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            ZoomMode = Microsoft.UI.Xaml.Controls.ZoomMode.Disabled
        };

        strip = new AEView { Background = null };
        cells = new();

        scroller.Content = strip;
        addSubview(scroller);
    }

    public void setAttachments(List<ChatAttachment> attachments)
    {
        var oldAttachments = this.attachments;
        // Copied so later changes to the caller's list can't change this view's list without a
        // reload.
        this.attachments = attachments.ToList();
        // This is true when the old and new id sequences match; scrollToEnd is queued only when
        // they differ and the new list isn't empty.
        var changed = oldAttachments.Select(attachment => attachment.id).SequenceEqual(attachments.Select(attachment => attachment.id));
        reload(oldAttachments);
        if (!changed && attachments.Count > 0) {
            // Queued on the main queue instead of run here, so it comes after the reload and the
            // layout request.
            DispatchQueue.main.async(scrollToEnd);
        }
        onAttachmentsChanged?.Invoke(this.attachments);
    }

    public void addAttachment(ChatAttachment attachment)
    {
        // The copy is taken before Add because the list changes in place, and reload needs the
        // earlier contents.
        var oldAttachments = attachments.ToList();
        attachments.Add(attachment);
        reload(oldAttachments);
        DispatchQueue.main.async(scrollToEnd);
        onAttachmentsChanged?.Invoke(attachments);
    }

    public void removeAttachment(int at)
    {
        // Doesn't change the list; it hands the attachment to onAttachmentRemoved. Indexes at or
        // past the end are ignored; a negative index isn't checked.
        if (at >= attachments.Count) return;
        onAttachmentRemoved?.Invoke(attachments[at]);
    }

    public void removeAttachment(string withId)
    {
        var i = attachments.FindIndex(attachment => attachment.id == withId);
        if (i >= 0) removeAttachment(i);
    }

    public void clearAllAttachments()
    {
        var oldAttachments = attachments;
        attachments = new List<ChatAttachment>();
        reload(oldAttachments);
        onAttachmentsChanged?.Invoke(attachments);
    }

    public List<ChatAttachment> getAttachments() => attachments;

    void reload(List<ChatAttachment> oldAttachments)
    {
        // Keys are copied with ToList first, since removing from a dictionary while enumerating it
        // would throw.
        foreach (var id in cells.Keys.Where(id => attachments.Any(attachment => attachment.id == id) == false).ToList())
        {
            cells[id].removeFromSuperview();
            cells.Remove(id);
        }

        foreach (var attachment in attachments)
        {
            AttachmentCell cell;
            if (cells.TryGetValue(attachment.id, out cell))
            {
                // An existing cell is reloaded only when the old list has no equal attachment,
                // going by ChatAttachment's equality; unchanged entries keep their state and
                // subscription.
                if (oldAttachments.Contains(attachment)) continue;
            } else {
                cell = new AttachmentCell();
                cells[attachment.id] = cell;
                strip.addSubview(cell);
            }

            var id = attachment.id;
            // Captures the id, not the index, so the callback still finds the right entry after
            // the list is reordered or shortened.
            cell.onRemove = () => removeAttachment(id);
            cell.load(attachment);
        }

        this.setNeedsLayout();
    }

    void scrollToEnd()
    {
        // In right-to-left layout offset 0 is the visual end of the strip.
        scroller.ChangeView(Screen.layoutIsRTL ? 0 : scroller.ScrollableWidth, null, null);
    }

    public override void layoutSubviews()
    {
        scroller.topLeft(0, 0, width, height);
        // Width is 8 units of padding per side plus 220 per cell and 10 per gap; for 3 attachments
        // that is 16 + 3 × 230 - 10 = 696 units, or the view width if larger.
        var w = Math.Max(width, 16.s() + attachments.Count * (220.s() + 10.s()) - 10.s());
        strip.topLeft(0, 0, w, height);
        // Width is set as well, so the ScrollViewer gets a content width to scroll over.
        strip.Width = w;
        for (var i = 0; i < attachments.Count; i++)
        {
            // Cell i starts at 8 + i × 230 units; if two attachments share an id, their one cell
            // ends up at the later slot.
            cells[attachments[i].id].left(8.s() + i * (220.s() + 10.s()), 0, 220.s(), 44.s());
        }
    }
}

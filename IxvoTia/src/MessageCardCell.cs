/*
 * Renders a message card inside a chat row. The card has an optional preview area (a map
 * thumbnail, an image or a link preview), an icon badge, title, subtitle and detail text, a
 * rounded group of fields, up to three action buttons, and a timestamp beside it that slides into
 * view. `load` binds one content value: it resets every view, rebuilds the field labels and
 * separators, and then starts the asynchronous preview loads. Each load callback checks the
 * represented reference, the content id and the message id, so a result that arrives after the
 * cell was rebound or reused is dropped. All geometry comes from the static `metrics`, which both
 * `contentHeight` and `layoutSubviews` call, so the row height and the placed frames agree. Button
 * and card taps reach `onAction` through `actionTapped`, which ignores them once a selection
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Acheron;
using static Acheron.ViewAcheron;
using CGRect = Windows.Foundation.Rect;
using CGSize = Windows.Foundation.Size;

namespace IxvoTia
{
    /// <summary>
    /// Cell state is rebuilt by `load` and cleared by `prepareForReuse`. Between the two, the
    /// represented references decide which asynchronous results may still change the views.
    /// </summary>
    public class MessageCardCell : ChatCell
    {
        readonly BubbleView cardView;
        readonly ImageView mapImageView;
        readonly Label mapPlaceholderLabel;
        readonly AEButton mapInteractionButton;
        readonly MessageCardLinkPreviewView linkPreviewView;
        readonly AEView iconBackgroundView;
        readonly ImageView iconView;
        readonly Label titleLabel;
        readonly Label subtitleLabel;
        readonly Label detailLabel;
        readonly AEView fieldGroupView;
        readonly Label timestampView;
        /// <summary>
        /// A fixed pool of three buttons is created once. A button's index is both its index into
        /// `content.actions` and the tag passed to `actionTapped`. Actions past the third get no
        /// button.
        /// </summary>
        readonly List<AEButton> actionButtons;
        /// <summary>
        /// Holds one label per field of the current content. The list is replaced on every `load`,
        /// after the old labels are removed from `fieldGroupView`.
        /// </summary>
        List<AttributedLabel> fieldLabels;
        /// <summary>
        /// Holds one separator between each pair of adjacent fields, so there is always one fewer
        /// than the number of field labels, and none for zero or one field.
        /// </summary>
        List<ColorView> fieldSeparatorViews;
        MessageCardContent content;
        /// <summary>
        /// When this is non-null, a choice has already been made for this card.
        /// `updateActionAppearance` then disables every button and `actionTapped` ignores further
        /// taps.
        /// </summary>
        string selectedActionId;
        bool actionsEnabled;
        /// <summary>
        /// True only for call, browser and vault cards that have at least one action. It lets a tap
        /// on the card body trigger the first action.
        /// </summary>
        bool callTapEnabled;
        double topPadding;
        /// <summary>
        /// The map and link requests are kept so that `cancelPreviewLoad` can cancel them when the
        /// cell is rebound or reused.
        /// </summary>
        MessageCardMapThumbnailLoader.Request mapRequest;
        MessageCardLinkMetadataLoader.Request linkPreviewRequest;
        /// <summary>
        /// Shows the link preview's loading icon after a delay. It is cancelled when the metadata
        /// arrives first.
        /// </summary>
        DispatchWorkItem linkPreviewPlaceholderWorkItem;
        /// <summary>
        /// These references identify what the cell currently shows. Every load callback compares
        /// them with the reference it captured, and `cancelPreviewLoad` clears them so late results
        /// are rejected.
        /// </summary>
        MessageCardMapThumbnailReference representedMapReference;
        MessageCardImageReference representedImageReference;
        MessageCardLinkPreviewReference representedLinkPreviewReference;
        /// <summary>
        /// Set only after a map thumbnail has loaded. `previewTapped` reads its coordinates.
        /// </summary>
        MessageCardMapThumbnailLoader.Result resolvedMapResult;
        public long? messageId;
        string assistantId;
        public Action<MessageCardSelection> onAction;

        /// <summary>
        /// Each pen property builds a new `Pen` on every read. Fonts and colors therefore follow
        /// the current theme and scale whenever layout runs again.
        /// </summary>
        static Pen titlePen => new Pen(FontDaltalia.medium(18 * Units.S), Theme.textTitle);
        static Pen subtitlePen => new Pen(FontDaltalia.medium(13 * Units.S), Theme.textSubtle);
        static Pen detailPen => new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
        static Pen fieldPen => new Pen(FontDaltalia.regular(14 * Units.S), Theme.textTitle);
        static Pen actionPen => new Pen(FontDaltalia.medium(14 * Units.S), Theme.textBold, Alignment.center);
        static Pen mapPlaceholderPen => new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.center);

        /// <summary>
        /// This is null while no content is bound, for example after `prepareForReuse`.
        /// </summary>
        public string cardId => content?.id;

        /// <summary>
        /// Builds the whole view tree once. Preview views, the placeholder and the interaction
        /// button start hidden and are revealed by `load` or by the `show*` methods.
        /// </summary>
        public MessageCardCell() : base()
        {
            cardView = new BubbleView();
            mapImageView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFill };
            mapPlaceholderLabel = new Label { numberOfLines = 0 };
            mapInteractionButton = AEButtonMitra.mitraCustom();
            linkPreviewView = new MessageCardLinkPreviewView();
            iconBackgroundView = new AEView();
            iconView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
            titleLabel = new Label { numberOfLines = 0 };
            subtitleLabel = new Label { numberOfLines = 0 };
            detailLabel = new Label { numberOfLines = 0 };
            fieldGroupView = new AEView();
            timestampView = new Label();
            actionButtons = Enumerable.Range(0, 3).Select(_ => AEButtonMitra.mitraCustom()).ToList();
            fieldLabels = new List<AttributedLabel>();
            fieldSeparatorViews = new List<ColorView>();
            actionsEnabled = true;
            // This default applies until `load` or `setTopPadding` supplies the row's padding.
            topPadding = Units.s(6);

            ViewAcheron.addSubview(contentView, cardView);
            var cardContent = cardView.contentView;
            mapImageView.isHidden = true;
            ViewAcheron.addSubview(cardContent, mapImageView);
            linkPreviewView.isHidden = true;
            ViewAcheron.addSubview(cardContent, linkPreviewView);
            mapPlaceholderLabel.isHidden = true;
            ViewAcheron.addSubview(cardContent, mapPlaceholderLabel);
            mapInteractionButton.isHidden = true;
            mapInteractionButton.addAction(previewTapped);
            ViewAcheron.addSubview(cardContent, mapInteractionButton);
            ViewAcheron.addSubview(cardContent, iconBackgroundView);
            ViewAcheron.addSubview(iconBackgroundView, iconView);
            ViewAcheron.addSubview(cardContent, titleLabel);
            ViewAcheron.addSubview(cardContent, subtitleLabel);
            ViewAcheron.addSubview(cardContent, detailLabel);
            ViewAcheron.addSubview(cardContent, fieldGroupView);
            for (int index = 0; index < actionButtons.Count; index++)
            {
                // The loop index is copied because a C# `for` variable is shared across
                // iterations. Without the copy, every closure would see the final value 3, and
                // `actionTapped` would reject every tap as out of range.
                var tag = index;
                var button = actionButtons[index];
                button.titleLabel.numberOfLines = 0;
                // Disabled buttons keep full opacity. After a selection every button is disabled,
                // yet the chosen one must stay readable with its inverted fill.
                button.disabledAlpha = 1;
                button.addAction(() => actionTapped(tag));
                ViewAcheron.addSubview(cardContent, button);
            }
            // Any tap on the card body is routed here. `callCardTapped` decides whether it counts
            // as the first action.
            cardContent.addAction(callCardTapped);

            TimestampHelper.configureTimestampLabel(timestampView);
            ViewAcheron.addSubview(contentView, timestampView);

            // A theme change recolors the views and forces layout again, so the pens, which read
            // `Theme` afresh, are reapplied.
            ActualThemeChanged += (_, _) =>
            {
                updateAppearance();
                setNeedsLayout();
            };
        }

        /// <summary>
        /// Binds `content` and `message` to the cell. Order matters: old loads are cancelled first,
        /// then state and views are reset, then appearance and selection are applied, and only then
        /// are new loads started.
        /// </summary>
        public void load(MessageCardContent content, Message message, double topPad, string selectedActionId)
        {
            // Cancels in-flight requests and clears the represented references before the new ones
            // are set, so callbacks from the previous binding fail their identity checks.
            cancelPreviewLoad();
            this.content = content;
            callTapEnabled = (content.kind is "call" or "browser" or "vault") && content.actions.Count > 0;
            messageId = message.id;
            assistantId = message.assistantId;
            topPadding = topPad;
            this.selectedActionId = selectedActionId;
            titleLabel.text = content.title;
            subtitleLabel.text = content.subtitle;
            detailLabel.text = content.detail;
            timestampView.text = TimestampHelper.format(message.created_at);
            // The timestamp stays invisible until `updateTimestampReveal` reports progress.
            timestampView.alpha = 0;
            var hasPreview = content.hasPreview;
            linkPreviewView.isHidden = true;
            // Browser screenshots are fitted whole. Map and image previews fill the frame and are
            // cropped.
            mapImageView.contentMode = content.kind == "browser"
                ? ImageView.ContentMode.scaleAspectFit
                : ImageView.ContentMode.scaleAspectFill;
            mapImageView.isHidden = !hasPreview;
            // The loading text is chosen in a fixed precedence: a map reference first, then an
            // image reference, then a link preview.
            mapPlaceholderLabel.text = content.mapThumbnailReference != null
                ? "Loading map…".localized
                : content.imageReference != null
                    ? "Loading image…".localized
                    : "Loading preview…".localized;
            // A browser card immediately shows the last frame stored for its content id, if there
            // is one. Other kinds start blank until their preview loads.
            mapImageView.image = content.kind == "browser"
                ? BrowserPreviewFrames.frame(content.id)
                : null;
            // Browser cards never show the loading text, because they show the cached frame or
            // nothing.
            mapPlaceholderLabel.isHidden = !hasPreview || content.kind == "browser";
            // The interaction button stays hidden and disabled until a map or link preview result
            // enables it.
            mapInteractionButton.isHidden = true;
            mapInteractionButton.isEnabled = false;
            AutomationProperties.SetName(
                mapInteractionButton,
                content.mapThumbnailReference != null
                    ? $"{content.title}, {"Map".localized}"
                    : $"{content.title}, {"Link".localized}");
            representedMapReference = content.mapThumbnailReference;
            representedImageReference = content.imageReference;
            representedLinkPreviewReference = content.linkPreviewReference;
            resolvedMapResult = null;
            iconBackgroundView.isHidden = content.kind == "browser";
            iconView.isHidden = content.kind == "browser";
            // Cards with a drawn icon get no image here, because `layoutSubviews` renders those
            // icons at badge size. Other cards use the connector logo, then the named icon, then
            // the "sparkles" image as a last fallback.
            iconView.image = content.usesPhoneAppIcon
                || content.usesBrowserAppIcon
                || content.usesDaltaliaLinkIcon
                || content.usesVaultIcon
                || content.desktopCallApp != null
                ? null
                : content.connectorLogo
                    ?? ImageDaltalia.daltalia(content.icon)
                    ?? ImageDaltalia.daltalia("sparkles");
            foreach (var label in fieldLabels)
            {
                ViewAcheron.removeFromSuperview(label);
            }
            foreach (var separator in fieldSeparatorViews)
            {
                ViewAcheron.removeFromSuperview(separator);
            }
            // Builds one label per field, named for accessibility by its `accessibilityLabel` or
            // else by its text. The attributed text itself is assigned during layout.
            fieldLabels = content.fields.Select(field =>
            {
                var label = new AttributedLabel { numberOfLines = 0 };
                AutomationProperties.SetName(label, field.accessibilityLabel ?? field.text);
                ViewAcheron.addSubview(fieldGroupView, label);
                return label;
            }).ToList();
            // `SkipLast(1)` yields one separator fewer than there are fields, so 3 fields give 2
            // separators. Separators start clear until `updateAppearance` colors them.
            fieldSeparatorViews = content.fields.SkipLast(1).Select(_ =>
            {
                var separator = new ColorView(ColorAcheron.clear);
                ViewAcheron.addSubview(fieldGroupView, separator);
                return separator;
            }).ToList();
            // Shows one button per action for the first three actions. A hidden button gets an
            // empty automation id. A visible one gets `message-card-{cardId}-{actionId}`.
            for (int index = 0; index < actionButtons.Count; index++)
            {
                var action = index < content.actions.Count ? content.actions[index] : null;
                actionButtons[index].isHidden = action == null;
                actionButtons[index].title = action?.label;
                AutomationProperties.SetAutomationId(
                    actionButtons[index],
                    action == null ? "" : $"message-card-{content.id}-{action.id}");
            }
            updateAppearance();
            applySelection(selectedActionId);
            setNeedsLayout();
            // Each start method returns at once when its reference is null, so usually at most one
            // of them does any work.
            startMapLoadIfNeeded(content, message);
            startImageLoadIfNeeded(content, message);
            startLinkPreviewLoadIfNeeded(content, message);
        }

        public void setTopPadding(double padding)
        {
            topPadding = padding;
            setNeedsLayout();
        }

        /// <summary>
        /// Stores the owner's record of the chosen action and restyles the buttons. Passing null
        /// re-enables them, as long as actions are enabled.
        /// </summary>
        public void applySelection(string actionId)
        {
            selectedActionId = actionId;
            updateActionAppearance();
        }

        public void setActionsEnabled(bool enabled)
        {
            actionsEnabled = enabled;
            updateActionAppearance();
        }

        /// <summary>
        /// Loads a map thumbnail sized to the preview frame. It shows the cached result
        /// synchronously when one exists, and otherwise requests it and shows the result when the
        /// callback passes its staleness checks.
        /// </summary>
        void startMapLoadIfNeeded(MessageCardContent content, Message message)
        {
            var reference = content.mapThumbnailReference;
            if (reference == null)
            {
                return;
            }
            var assistantId = message.assistantId;
            // A map is only requested for a message that has an assistant id and belongs to the
            // signed-in user. Any other case shows the unavailable state straight away.
            if (assistantId == null || message.user_id.Length == 0 || message.user_id != Observers.user.userId)
            {
                showMapUnavailable(reference);
                return;
            }
            // Uses the same `metrics` as layout so the requested size matches the frame the image
            // will fill. Before the first layout the content width is 0, so the measured table
            // width is used instead.
            var metrics = MessageCardCell.metrics(
                content,
                contentView.width > 0 ? contentView.width : Message.measuredTableWidth);
            // A zero-sized frame means no preview area exists, so nothing is requested.
            if (metrics.mapFrame.Width <= 0 || metrics.mapFrame.Height <= 0)
            {
                showMapUnavailable(reference);
                return;
            }
            var size = new CGSize(metrics.mapFrame.Width, metrics.mapFrame.Height);
            var loader = MessageCardMapThumbnailLoader.shared;
            var cached = loader.cachedResult(reference, assistantId, message.user_id, size);
            if (cached != null)
            {
                showMapResult(cached);
                return;
            }
            // The callback drops the result if the cell was rebound to another reference, card or
            // message, or if the signed-in user changed. `mapRequest` is cleared only after these
            // checks pass, because a newer load may own the field by then.
            mapRequest = loader.load(reference, assistantId, message.user_id, size, result =>
            {
                if (representedMapReference != reference
                    || this.content?.id != content.id
                    || messageId != message.id
                    || message.user_id != Observers.user.userId)
                {
                    return;
                }
                mapRequest = null;
                if (result == null)
                {
                    showMapUnavailable(reference);
                    return;
                }
                showMapResult(result);
            });
        }

        /// <summary>
        /// Loads the image preview when the message belongs to the signed-in user and the reference
        /// `belongs` to that user. This load keeps no request handle, so a stale result is rejected
        /// only by the identity checks in the callback.
        /// </summary>
        void startImageLoadIfNeeded(MessageCardContent content, Message message)
        {
            var reference = content.imageReference;
            if (reference == null)
            {
                return;
            }
            if (message.user_id.Length == 0 || message.user_id != Observers.user.userId || !reference.belongs(message.user_id))
            {
                showImageUnavailable(reference);
                return;
            }
            ImageLoadingManager.shared.loadImage(
                reference.url,
                ImageLoadingManager.Priority.high,
                false,
                image =>
                {
                    if (representedImageReference != reference
                        || this.content?.id != content.id
                        || messageId != message.id
                        || message.user_id != Observers.user.userId)
                    {
                        return;
                    }
                    if (image == null)
                    {
                        showImageUnavailable(reference);
                        return;
                    }
                    showImageResult(image);
                });
        }

        /// <summary>
        /// Link previews show an empty preview at once and then fill it in from cached or fetched
        /// metadata. A loading icon appears only if the fetch takes longer than 0.75 seconds.
        /// </summary>
        void startLinkPreviewLoadIfNeeded(MessageCardContent content, Message message)
        {
            var reference = content.linkPreviewReference;
            if (reference == null)
            {
                return;
            }
            linkPreviewView.setFallbackIcon(content.icon);
            // The empty preview is shown without animation, so the preview area is occupied and
            // tappable right away.
            showLinkPreviewResult(new MessageCardLinkPreview(null), animated: false);
            linkPreviewView.beginLoading();
            var cached = MessageCardLinkMetadataLoader.shared.cachedPreview(reference.url);
            if (cached != null)
            {
                // The transition is animated only when a hero image will change the view's look.
                showLinkPreviewResult(cached, cached.heroImage != null);
                return;
            }
            // This delayed placeholder checks the same identity as the result callback, so it
            // never touches a cell that has since been rebound.
            var placeholderWorkItem = new DispatchWorkItem(() =>
            {
                if (representedLinkPreviewReference != reference
                    || this.content?.id != content.id
                    || messageId != message.id)
                {
                    return;
                }
                linkPreviewView.showLoadingIcon();
            });
            linkPreviewPlaceholderWorkItem = placeholderWorkItem;
            DispatchQueue.main.asyncAfter(0.75, placeholderWorkItem);
            linkPreviewRequest = MessageCardLinkMetadataLoader.shared.load(reference.url, preview =>
            {
                if (representedLinkPreviewReference != reference
                    || this.content?.id != content.id
                    || messageId != message.id)
                {
                    return;
                }
                // The request is done, so the pending placeholder is cancelled. The loading icon
                // then never appears after a fast result.
                linkPreviewRequest = null;
                linkPreviewPlaceholderWorkItem?.cancel();
                linkPreviewPlaceholderWorkItem = null;
                if (preview == null)
                {
                    // No metadata: the view keeps its fallback icon and stops its loading state.
                    linkPreviewView.finishLoadingWithoutImage();
                    return;
                }
                showLinkPreviewResult(preview, preview.heroImage != null);
            });
        }

        /// <summary>
        /// Callers have already done the staleness checks. This shows the thumbnail, enables the
        /// map tap and hides the badge, which would otherwise sit over the map's center.
        /// </summary>
        void showMapResult(MessageCardMapThumbnailLoader.Result result)
        {
            mapImageView.image = result.image;
            mapImageView.isHidden = false;
            mapPlaceholderLabel.isHidden = true;
            mapInteractionButton.isHidden = false;
            mapInteractionButton.isEnabled = true;
            resolvedMapResult = result;
            iconBackgroundView.isHidden = true;
            iconView.isHidden = true;
        }

        /// <summary>
        /// Ignores a stale call for a reference the cell no longer represents. It shows the text
        /// and the badge over the empty preview area, because with a preview the icon frame is
        /// centered there.
        /// </summary>
        void showMapUnavailable(MessageCardMapThumbnailReference reference)
        {
            if (representedMapReference != reference)
            {
                return;
            }
            mapImageView.image = null;
            mapImageView.isHidden = false;
            mapPlaceholderLabel.text = "Map preview unavailable".localized;
            mapPlaceholderLabel.isHidden = false;
            mapInteractionButton.isHidden = true;
            mapInteractionButton.isEnabled = false;
            resolvedMapResult = null;
            iconBackgroundView.isHidden = false;
            iconView.isHidden = false;
        }

        /// <summary>
        /// For browser cards the image is stored under the card id, so the next `load` of that card
        /// shows it at once, and it crossfades in over 0.2 seconds. The map tap stays disabled,
        /// since only maps and links open something.
        /// </summary>
        void showImageResult(Image image)
        {
            if (content?.kind == "browser" && content.id is { } id)
            {
                BrowserPreviewFrames.setFrame(image, id);
                ViewAnimation.transition(mapImageView, 0.2, () => mapImageView.image = image);
            }
            else
            {
                mapImageView.image = image;
            }
            mapImageView.isHidden = false;
            mapPlaceholderLabel.isHidden = true;
            mapInteractionButton.isHidden = true;
            mapInteractionButton.isEnabled = false;
            iconBackgroundView.isHidden = true;
            iconView.isHidden = true;
        }

        void showImageUnavailable(MessageCardImageReference reference)
        {
            if (representedImageReference != reference)
            {
                return;
            }
            // A browser card that already shows a frame keeps it rather than swapping in the
            // unavailable text.
            if (content?.kind == "browser" && mapImageView.image != null)
            {
                return;
            }
            mapImageView.image = null;
            mapImageView.isHidden = false;
            mapPlaceholderLabel.text = "Image preview unavailable".localized;
            mapPlaceholderLabel.isHidden = false;
            mapInteractionButton.isHidden = true;
            mapInteractionButton.isEnabled = false;
            // Browser cards never show the badge, even when their image fails.
            iconBackgroundView.isHidden = content?.kind == "browser";
            iconView.isHidden = content?.kind == "browser";
        }

        /// <summary>
        /// Shows the link preview in the shared preview frame, hiding the map image views. It
        /// enables the interaction button so that `previewTapped` can open the URL.
        /// </summary>
        void showLinkPreviewResult(MessageCardLinkPreview preview, bool animated)
        {
            if (animated)
            {
                ViewAnimation.transition(linkPreviewView, 0.2, () => linkPreviewView.load(preview));
            }
            else
            {
                linkPreviewView.load(preview);
            }
            linkPreviewView.isHidden = false;
            mapImageView.isHidden = true;
            mapPlaceholderLabel.isHidden = true;
            mapInteractionButton.isHidden = false;
            mapInteractionButton.isEnabled = true;
            iconBackgroundView.isHidden = true;
            iconView.isHidden = true;
            setNeedsLayout();
        }

        /// <summary>
        /// Clearing the represented references is what makes callbacks still in flight, including
        /// the uncancellable image load, reject their results.
        /// </summary>
        void cancelPreviewLoad()
        {
            linkPreviewPlaceholderWorkItem?.cancel();
            linkPreviewPlaceholderWorkItem = null;
            mapRequest?.cancel();
            mapRequest = null;
            linkPreviewRequest?.cancel();
            linkPreviewRequest = null;
            linkPreviewView.isHidden = true;
            representedMapReference = null;
            representedImageReference = null;
            representedLinkPreviewReference = null;
            resolvedMapResult = null;
        }

        /// <summary>
        /// A link preview takes precedence over a map. A map opens only once a thumbnail has
        /// resolved, because `resolvedMapResult` holds the coordinates.
        /// </summary>
        void previewTapped()
        {
            if (representedLinkPreviewReference?.url is { } url)
            {
                MitraWebPresenter.open(
                    url,
                    linkPreviewView,
                    MitraWebPresenter.assistantName(assistantId));
                return;
            }
            // A loaded map opens its place in the desktop's maps app.
            if (resolvedMapResult is { } map)
            {
                // The invariant formatting keeps a period as the decimal separator in every
                // locale, giving a URI such as `geo:48.85,2.35`.
                MitraWebPresenter.open(
                    new Uri(FormattableString.Invariant($"geo:{map.latitude},{map.longitude}")),
                    mapImageView,
                    MitraWebPresenter.assistantName(assistantId));
            }
        }

        /// <summary>
        /// Rechecks the kind, the action count and `actionsEnabled` at tap time, then delegates to
        /// `actionTapped(0)`. That method also refuses once an action is selected.
        /// </summary>
        void callCardTapped()
        {
            if (!callTapEnabled || content == null
                || content.kind is not ("call" or "browser" or "vault") || content.actions.Count == 0
                || !actionsEnabled)
            {
                return;
            }
            actionTapped(0);
        }

        /// <summary>
        /// Reports the chosen action without setting `selectedActionId` itself. The owner is
        /// expected to call `applySelection`. Taps are ignored after a selection, with no content
        /// bound, for a tag beyond the action list, or with no handler.
        /// </summary>
        void actionTapped(int tag)
        {
            if (selectedActionId != null || content is not { } currentContent || tag >= currentContent.actions.Count || onAction is not { } action)
            {
                return;
            }
            var option = currentContent.actions[tag];
            action(new MessageCardSelection(
                currentContent.id,
                option.id,
                option.responseText,
                currentContent.kind,
                currentContent.browserNeedsUser));
        }

        /// <summary>
        /// Applies the theme colors. The badge tile is clear when the icon is drawn or the logo
        /// carries its own background. Otherwise it uses the connector's tile color, or the control
        /// background.
        /// </summary>
        void updateAppearance()
        {
            cardView.fillColor = Theme.backControl;
            cardView.borderColor = Theme.separator;
            cardView.borderWidth = Units.s(0.5);
            mapImageView.backgroundColor = Theme.backControl;
            iconView.tintColor = Theme.textButton;
            var badgeUsesImage = content?.permissionType != null
                || content?.usesPhoneAppIcon == true
                || content?.usesBrowserAppIcon == true
                || content?.usesDaltaliaLinkIcon == true
                || content?.usesVaultIcon == true
                || content?.desktopCallApp != null
                || content?.connectorLogoIncludesBackground == true;
            iconBackgroundView.backgroundColor = badgeUsesImage
                ? ColorAcheron.clear
                : content?.connectorLogoTileColor ?? Theme.backControl;
            fieldGroupView.backgroundColor = Theme.backControl;
            foreach (var separator in fieldSeparatorViews)
            {
                separator.backgroundColor = Theme.separator;
            }
            linkPreviewView.applyColors();
            updateActionAppearance();
        }

        /// <summary>
        /// A selected button inverts its fill: white in dark mode, black in light mode, with the
        /// opposite title color. Unselected buttons get an 8% monochrome fill with the strong title
        /// color. Buttons are enabled only while actions are enabled and nothing is selected.
        /// </summary>
        void updateActionAppearance()
        {
            if (content is not { } currentContent)
            {
                return;
            }
            for (int index = 0; index < actionButtons.Count && index < currentContent.actions.Count; index++)
            {
                var button = actionButtons[index];
                var action = currentContent.actions[index];
                var selected = action.id == selectedActionId;
                var activeFill = Theme.isDark ? ColorAcheron.white : ColorAcheron.black;
                var inactiveFill = Theme.isDark ? ColorAcheron.black : ColorAcheron.white;
                button.fillColor = selected ? activeFill : ColorAcheron.alpha(Theme.textMonochrome, 0.08);
                var activeTitle = selected
                    ? inactiveFill
                    : activeFill;
                button.isEnabled = actionsEnabled && selectedActionId == null;
                button.pen = actionPen.clone(color: activeTitle);
                button.tintColor = activeTitle;
                button.alpha = 1;
            }
        }

        /// <summary>
        /// Cancels the loads and returns every view to the state the constructor left it in.
        /// Resetting the translations undoes any timestamp reveal shift, and removing the field
        /// views keeps them from leaking into the next binding.
        /// </summary>
        public override void prepareForReuse()
        {
            base.prepareForReuse();
            cancelPreviewLoad();
            content = null;
            messageId = null;
            onAction = null;
            selectedActionId = null;
            actionsEnabled = true;
            callTapEnabled = false;
            timestampView.text = null;
            timestampView.alpha = 0;
            timestampView.Translation = Vector3.Zero;
            contentView.alpha = 1;
            cardView.Translation = Vector3.Zero;
            linkPreviewView.isHidden = true;
            mapImageView.image = null;
            mapImageView.isHidden = true;
            mapPlaceholderLabel.text = null;
            mapPlaceholderLabel.isHidden = true;
            mapInteractionButton.isHidden = true;
            mapInteractionButton.isEnabled = false;
            iconBackgroundView.isHidden = false;
            iconView.isHidden = false;
            iconView.image = null;
            foreach (var label in fieldLabels)
            {
                ViewAcheron.removeFromSuperview(label);
            }
            foreach (var separator in fieldSeparatorViews)
            {
                ViewAcheron.removeFromSuperview(separator);
            }
            fieldLabels = new List<AttributedLabel>();
            fieldSeparatorViews = new List<ColorView>();
            foreach (var button in actionButtons)
            {
                button.title = null;
                button.image = null;
                button.isHidden = true;
                button.isEnabled = true;
                button.alpha = 1;
            }
        }

        public void updateTimestampReveal(double progress)
        {
            // Progress fades the timestamp in and shifts the card by `progress` times 80 scaled
            // units. The remaining numbers are passed through unchanged.
            TimestampHelper.applyReveal(timestampView, progress, 60);
            TimestampHelper.applyBubbleShift(cardView, progress * Units.s(80), 100, 160);
        }

        /// <summary>
        /// Row height is the card height plus 10 scaled units of spacing below the card.
        /// </summary>
        public static double contentHeight(MessageCardContent content, double tableWidth)
        {
            return metrics(content, tableWidth).cardHeight + Units.s(10);
        }

        /// <summary>
        /// A pure layout function of the content and the table width, returning frames in the
        /// card's content coordinates. For example, a table width of 400 scaled units gives a card
        /// width of min(400 − 32, 500) = 368 and a text width of 336.
        /// </summary>
        public static Metrics metrics(MessageCardContent content, double tableWidth)
        {
            var width = Math.Min(tableWidth - Units.s(32), Units.s(content.kind == "browser" ? 360 : 500));
            var horizontalPadding = Units.s(16);
            var textWidth = width - horizontalPadding * 2;
            var actionSize = Units.s(36);
            var hasPreview = content.hasPreview;
            // Browser previews are a fixed 160 high. Link previews use 16:9, so a width of 368
            // gives 207. Map and image previews are half the width, 184 here.
            var mapHeight = content.kind == "browser"
                ? (hasPreview ? Units.s(160) : 0)
                : content.linkPreviewReference != null
                    ? width * 9 / 16
                    : hasPreview ? width / 2 : 0;
            var mapFrame = hasPreview ? new CGRect(0, 0, width, mapHeight) : new CGRect(0, 0, 0, 0);
            var mapInteractionFrame = mapFrame;
            // The placeholder is 64 narrower than the card but never under 80. Its height is
            // measured with the unavailable text, not the loading text.
            var mapPlaceholderWidth = Math.Max(Units.s(80), width - Units.s(64));
            var mapPlaceholderText = content.mapThumbnailReference != null
                ? "Map preview unavailable".localized
                : content.imageReference != null
                    ? "Image preview unavailable".localized
                    : "Link preview unavailable".localized;
            var mapPlaceholderHeight = hasPreview
                ? textHeight(mapPlaceholderText, mapPlaceholderPen, mapPlaceholderWidth)
                : 0;
            // The placeholder text starts 8 below the preview's center, and the badge ends 5 above
            // it, so the two stack around the center line.
            var mapPlaceholderFrame = hasPreview
                ? new CGRect(
                    mapFrame.X + mapFrame.Width / 2 - mapPlaceholderWidth / 2,
                    mapFrame.Y + mapFrame.Height / 2 + Units.s(8),
                    mapPlaceholderWidth,
                    mapPlaceholderHeight)
                : new CGRect(0, 0, 0, 0);
            var iconFrame = hasPreview
                ? new CGRect(
                    mapFrame.X + mapFrame.Width / 2 - actionSize / 2,
                    mapFrame.Y + mapFrame.Height / 2 - actionSize - Units.s(5),
                    actionSize,
                    actionSize)
                : new CGRect(horizontalPadding, horizontalPadding, actionSize, actionSize);
            // Without a preview, and except for browser cards, the header is indented past the
            // badge: 16 + 36 + 12 = 64.
            var headerX = hasPreview || content.kind == "browser" ? horizontalPadding : horizontalPadding + actionSize + Units.s(12);
            var headerWidth = width - headerX - horizontalPadding;
            var headerY = hasPreview ? mapFrame.Bottom + Units.s(16) : horizontalPadding;
            var titleHeight = textHeight(content.title, titlePen, headerWidth);
            var subtitleHeight = textHeight(content.subtitle, subtitlePen, headerWidth);
            var detailHeight = textHeight(content.detail, detailPen, headerWidth);
            var titleFrame = new CGRect(headerX, headerY, headerWidth, titleHeight);
            // The 3 and 5 gaps are added only when the subtitle or detail has text, so an empty
            // line collapses to nothing.
            var subtitleFrame = new CGRect(headerX, titleFrame.Bottom + (content.subtitle.Length == 0 ? 0 : Units.s(3)), headerWidth, subtitleHeight);
            var detailFrame = new CGRect(headerX, subtitleFrame.Bottom + (content.detail.Length == 0 ? 0 : Units.s(5)), headerWidth, detailHeight);
            var headerBottom = Math.Max(titleFrame.Bottom, Math.Max(subtitleFrame.Bottom, detailFrame.Bottom));
            // The card is at least tall enough for the badge when the header text is short.
            var cardHeight = Math.Max(iconFrame.Bottom, headerBottom);
            var fieldGroupFrame = new CGRect(0, 0, 0, 0);
            var fieldFrames = new List<CGRect>();
            var fieldSeparatorFrames = new List<CGRect>();
            // Field frames are relative to the field group, inset 12 horizontally and 10
            // vertically. Each separator sits 7 below a field, and the next field starts 7.5
            // further down. With field heights 20 and 38: y runs 10 → 30, separator at 37, second
            // field at 44.5, end at 82.5, and the group height is 92.5.
            if (content.fields.Count > 0)
            {
                cardHeight += Units.s(12);
                var fieldContentInset = Units.s(12);
                var fieldContentWidth = textWidth - fieldContentInset * 2;
                var verticalInset = Units.s(10);
                var y = verticalInset;
                for (int index = 0; index < content.fields.Count; index++)
                {
                    var field = content.fields[index];
                    // Rounding up and adding 1 keeps the last line of text from being clipped by
                    // fractional heights.
                    var height = Math.Ceiling(fieldText(field).size(fieldContentWidth, 0).Height) + 1;
                    fieldFrames.Add(GeometryAcheron.of(fieldContentInset, y, fieldContentWidth, height));
                    y += height;
                    if (index < content.fields.Count - 1)
                    {
                        y += Units.s(7);
                        fieldSeparatorFrames.Add(GeometryAcheron.of(fieldContentInset, y, fieldContentWidth, Units.s(0.5)));
                        y += Units.s(7.5);
                    }
                }
                var fieldGroupHeight = y + Units.s(10);
                fieldGroupFrame = GeometryAcheron.of(horizontalPadding, cardHeight, textWidth, fieldGroupHeight);
                cardHeight += fieldGroupHeight;
            }
            var actionFrames = new List<CGRect>();
            if (content.actions.Count > 0)
            {
                cardHeight += Units.s(14);
                var actionWidth = width - horizontalPadding * 2;
                // Two actions sit side by side when neither label wraps at half the width minus
                // the 8 gap. Both then take the taller height, never under 42.
                if (content.actions.Count == 2 && !shouldStack(content.actions, (actionWidth - Units.s(8)) / 2))
                {
                    var buttonWidth = (actionWidth - Units.s(8)) / 2;
                    var buttonHeight = content.actions.Aggregate(
                        Units.s(42),
                        (height, action) => Math.Max(height, actionButtonHeight(action, buttonWidth)));
                    actionFrames.Add(GeometryAcheron.of(horizontalPadding, cardHeight, buttonWidth, buttonHeight));
                    actionFrames.Add(GeometryAcheron.of(
                        horizontalPadding + buttonWidth + Units.s(8),
                        cardHeight,
                        buttonWidth,
                        buttonHeight));
                    cardHeight += buttonHeight;
                }
                else
                {
                    // Otherwise every action gets a full-width row with 8 between rows. The
                    // trailing gap is removed after the loop.
                    foreach (var action in content.actions)
                    {
                        var buttonHeight = actionButtonHeight(action, actionWidth);
                        actionFrames.Add(GeometryAcheron.of(horizontalPadding, cardHeight, actionWidth, buttonHeight));
                        cardHeight += buttonHeight + Units.s(8);
                    }
                    cardHeight -= Units.s(8);
                }
            }
            // Bottom padding of 14 closes the card.
            cardHeight += Units.s(14);
            return new Metrics(
                width,
                cardHeight,
                mapFrame,
                mapInteractionFrame,
                mapPlaceholderFrame,
                iconFrame,
                titleFrame,
                subtitleFrame,
                detailFrame,
                fieldGroupFrame,
                fieldFrames,
                fieldSeparatorFrames,
                actionFrames);
        }

        /// <summary>
        /// Builds a field's text. An optional label line comes first in a smaller subtle font with
        /// 4 of paragraph spacing, and the field text follows. Both measurement and display use
        /// this text, so they match.
        /// </summary>
        static AttributedString fieldText(MessageCardContent.Field field)
        {
            var text = new AttributedString();
            if (field.label is string label)
            {
                var labelPen = new Pen(FontDaltalia.medium(12 * Units.S), Theme.textSubtle);
                text.append(label + "\n", new TextAttributes
                {
                    font = labelPen.font,
                    color = labelPen.color,
                    paragraph = new ParagraphStyle { paragraphSpacing = Units.s(4) },
                });
            }
            text.append(field.text, new TextAttributes
            {
                font = fieldPen.font,
                color = fieldPen.color,
            });
            return text;
        }

        /// <summary>
        /// Empty text measures 0, which lets optional lines collapse. Otherwise the height is
        /// rounded up plus 1, like the field heights.
        /// </summary>
        static double textHeight(string text, Pen pen, double width)
        {
            return text.Length == 0
                ? 0
                : Math.Ceiling(pen.size(text, width, 0).Height) + 1;
        }

        /// <summary>
        /// The title width leaves 48 for the button's insets, but never less than 40. The button
        /// height is the label height plus 16, never under 42.
        /// </summary>
        static double actionButtonHeight(MessageCardContent.Action action, double width)
        {
            var titleWidth = Math.Max(Units.s(40), width - Units.s(48));
            return Math.Max(
                Units.s(42),
                textHeight(action.label, actionPen, titleWidth) + Units.s(16));
        }

        /// <summary>
        /// Compares each label's height with the height of one line ("Ag") plus 1 of tolerance. Any
        /// label that wraps makes the two actions stack.
        /// </summary>
        static bool shouldStack(List<MessageCardContent.Action> actions, double width)
        {
            var titleWidth = Math.Max(Units.s(40), width - Units.s(48));
            var singleLineHeight = textHeight("Ag", actionPen, titleWidth);
            return actions.Any(action => textHeight(action.label, actionPen, titleWidth) > singleLineHeight + Units.s(1));
        }

        /// <summary>
        /// Recomputes `metrics` with the real content width and places every view. Because
        /// `contentHeight` uses the same function, the card fills exactly the height the row was
        /// given.
        /// </summary>
        public override void layoutSubviews()
        {
            base.layoutSubviews();
            if (content == null)
            {
                return;
            }
            var m = metrics(content, contentView.width);
            // The card sits 16 from the left edge and `topPadding` from the top.
            ViewAcheron.topLeft(cardView, Units.s(16), topPadding, m.cardWidth, m.cardHeight);
            cardView.corners = new Microsoft.UI.Xaml.CornerRadius(Units.s(22));
            cardView.contentView.cornerRadius = Units.s(22);
            place(mapImageView, m.mapFrame);
            place(linkPreviewView, m.mapFrame);
            mapPlaceholderLabel.pen = mapPlaceholderPen;
            place(mapPlaceholderLabel, m.mapPlaceholderFrame);
            place(mapInteractionButton, m.mapInteractionFrame);
            mapInteractionButton.radius = 0;
            place(iconBackgroundView, m.iconFrame);
            iconBackgroundView.cornerRadius = Units.s(11);
            // Drawn icons fill the whole badge and are rendered at the badge width, with the
            // permission icon checked first. Plain glyphs are centered at 17 by 17.
            if (content.permissionType is PermissionType permission)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
                iconView.image = PermissionTypeDaltalia.renderIcon(permission, m.iconFrame.Width);
            }
            else if (content.usesPhoneAppIcon)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
                iconView.image = OutboundCallingModeDaltalia.renderPhoneIcon(m.iconFrame.Width);
            }
            else if (content.usesVaultIcon)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
                iconView.image = MessageCardContent.vaultIcon(m.iconFrame.Width);
            }
            else if (content.usesBrowserAppIcon)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
                iconView.image = BrowserPermissionStepDaltalia.renderIcon(m.iconFrame.Width);
            }
            else if (content.usesDaltaliaLinkIcon)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
                iconView.image = DaltaliaLinkStepDaltalia.renderIcon(m.iconFrame.Width);
            }
            else if (content.desktopCallApp is DesktopCallApp app)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
                iconView.image = DesktopCallAppDaltalia.renderIcon(app, m.iconFrame.Width);
            }
            else if (content.connectorLogoIncludesBackground)
            {
                ViewAcheron.topLeft(iconView, 0, 0, m.iconFrame.Width, m.iconFrame.Width);
            }
            else
            {
                ViewAcheron.center(iconView, 0, 0, Units.s(17), Units.s(17));
            }
            titleLabel.pen = titlePen;
            subtitleLabel.pen = subtitlePen;
            detailLabel.pen = detailPen;
            place(titleLabel, m.titleFrame);
            place(subtitleLabel, m.subtitleFrame);
            place(detailLabel, m.detailFrame);
            place(fieldGroupView, m.fieldGroupFrame);
            fieldGroupView.cornerRadius = Units.s(13);
            // Both counts bound the loops, so a mismatch between the views and the frames places
            // only the pairs that exist.
            for (int index = 0; index < fieldLabels.Count && index < m.fieldFrames.Count; index++)
            {
                fieldLabels[index].attributedText = fieldText(content.fields[index]);
                place(fieldLabels[index], m.fieldFrames[index]);
            }
            for (int index = 0; index < fieldSeparatorViews.Count && index < m.fieldSeparatorFrames.Count; index++)
            {
                place(fieldSeparatorViews[index], m.fieldSeparatorFrames[index]);
            }
            for (int index = 0; index < actionButtons.Count && index < m.actionFrames.Count; index++)
            {
                place(actionButtons[index], m.actionFrames[index]);
                actionButtons[index].radius = Units.s(12);
            }
            // The timestamp is right-aligned 16 from the edge and centered vertically on the card,
            // at least 40 wide.
            timestampView.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textChatMeta);
            var timestampSize = timestampView.pen.size(timestampView.text ?? "");
            timestampView.topRight(
                -Units.s(16),
                cardView.topEdge + m.cardHeight / 2 - timestampSize.Height / 2,
                Math.Max(Units.s(40), timestampSize.Width),
                timestampSize.Height);
        }

        static void place(UIElement view, CGRect frame)
        {
            ViewAcheron.topLeft(view, frame.X, frame.Y, frame.Width, frame.Height);
        }

        /// <summary>
        /// Frames are in the card's content coordinates, except `fieldFrames` and
        /// `fieldSeparatorFrames`, which are relative to the field group.
        /// </summary>
        public sealed record Metrics(
            double cardWidth,
            double cardHeight,
            CGRect mapFrame,
            CGRect mapInteractionFrame,
            CGRect mapPlaceholderFrame,
            CGRect iconFrame,
            CGRect titleFrame,
            CGRect subtitleFrame,
            CGRect detailFrame,
            CGRect fieldGroupFrame,
            List<CGRect> fieldFrames,
            List<CGRect> fieldSeparatorFrames,
            List<CGRect> actionFrames);
    }
}

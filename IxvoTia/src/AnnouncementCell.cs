/*
 * Renders one call-transcript announcement as a rounded pill with a leading avatar, centered
 * formatted text, an optional trailing glyph or avatar, and any embedded images, videos, audio
 * players and file attachments. load resets the recycled cell, picks the avatar and trailing
 * decoration from the line's announcement type, tool name and raw text, then pulls media URLs out
 * of the raw text and builds a subview for each one. measure produces one Metrics value that both
 * sizeThatFits and layoutSubviews use, so the reported row height and the actual placement agree.
 * Image, thumbnail and URL-signing callbacks arrive later, so each checks that its URL or view
 * still belongs to the cell before applying, and imageDidLoad relays height changes to the table.
 * Inline video keeps at most one MediaPlayer, tracked by videoHostView, videoPlayer and
 * videoPlaying and torn down in stopVideo.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Windows.Foundation;
using Windows.UI;

using Acheron;
using Image = Acheron.Image;

using Windows.Media.Playback;

namespace IxvoTia
{
    /// <summary>A transcript announcement rendered as a rounded notification pill</summary>
    public class AnnouncementCell : AEView
    {
        /// <summary>The transcript table containing this cell; laid out again when an image loads</summary>
        public AETableView? tableView;
        /// <summary>Whether this transcript row uses swipe-revealed timestamps</summary>
        public bool revealsTimestampOnSwipe;

        /// <summary>
        /// The pill itself. Every piece of content except the time label lives inside it, and it is
        /// the view that the timestamp swipe translates horizontally.
        /// </summary>
        public readonly AEView containerView;
        /// <summary>
        /// Added to containerView before any other subview, so it is drawn behind the content. It
        /// provides the pill's fill, border and corner radius.
        /// </summary>
        private readonly Border containerShape;
        /// <summary>
        /// Because load hides this view for every line, measure gives it no width once a line is
        /// loaded.
        /// </summary>
        public readonly ImageView iconView;
        /// <summary>The person, assistant or app the announcement is about</summary>
        public readonly ImageView contactAvatarView;
        /// <summary>
        /// Multi-line formatted text. Link taps are handed to ApplicationDaltalia.openDaltalia in
        /// the constructor.
        /// </summary>
        public readonly AttributedLabel announcementTextView;
        /// <summary>
        /// Used only for the image-only case, where a failed load swaps it for the tappable URL
        /// text. In other cases all images go into extraImageViews.
        /// </summary>
        public readonly ImageView inlineImageView;
        /// <summary>Trailing decoration: direction/tool glyph or, for transfers, the receiving assistant's avatar</summary>
        public readonly ImageView trailingIconView;
        /// <summary>
        /// True when the trailing view holds an avatar rather than a glyph. This selects the
        /// 24-unit height in measure and the round corners in layoutSubviews.
        /// </summary>
        private bool trailingIsAvatar;
        /// <summary>
        /// Width-to-height ratio of the trailing glyph, which measure multiplies by the trailing
        /// height. For example, a 28×14 glyph gives an aspect of 2 and a width of twice s(14).
        /// </summary>
        private double trailingAspect;
        /// <summary>
        /// The pill for the first file embed. Tapping it previews fileURL.
        /// </summary>
        public readonly AEView fileAttachmentView;
        public readonly ImageView fileIconView;
        public readonly Label fileNameLabel;
        public readonly Label timeLabel;
        /// <summary>
        /// line.rawText, falling back to line.text. The tool-name checks and media extraction
        /// search this string, not the displayed text.
        /// </summary>
        private string rawMessage = "";
        /// <summary>
        /// URL of the primary image load. The load callback compares against it so that a result
        /// arriving after reuse or reload is dropped.
        /// </summary>
        private Uri? imageURL;
        private Uri? fileURL;
        /// <summary>
        /// Holds extra images and also VideoTile instances, since VideoTile derives from ImageView.
        /// Videos are therefore sized and laid out as images. Async callbacks check membership here
        /// to tell whether their view is still current.
        /// </summary>
        private readonly List<ImageView> extraImageViews = [];
        private readonly List<FileTile> extraFileViews = [];
        private readonly List<CompactAudioPlayerView> audioPlayerViews = [];
        /// <summary>
        /// Guard for the primary file thumbnail callback, in the same way imageURL guards image
        /// loads.
        /// </summary>
        private Uri? fileThumbnailURL;
        /// <summary>Inline transcript video playback</summary>
        private MediaPlayer? videoPlayer;
        /// <summary>
        /// The element is inserted into videoHostView and is released and removed in stopVideo.
        /// </summary>
        private MediaPlayerElement? videoPlayerElement;
        /// <summary>
        /// The tile that owns or is about to own the player. It is set before signing completes, so
        /// a late start can tell whether it is still wanted.
        /// </summary>
        private VideoTile? videoHostView;
        /// <summary>
        /// Mirrors whether the player was last told to play. It drives the play/pause toggle and
        /// the play icon's visibility.
        /// </summary>
        private bool videoPlaying;

        /// <summary>A leading content glyph with a shared trailing arrow, used for the
        /// inbound and mixed call-direction indicators; reads as "<content>, <arrow>"</summary>
        private static Image? glyphArrowIcon(string leading, string symbol)
        {
            // If either image cannot be found, null is returned. load then shows an empty trailing
            // slot, using the aspect of 1 it reset just before.
            var glyph = Image.named(leading)?.withRenderingMode(true);
            var arrow = ImageDaltalia.daltalia(symbol);
            if (glyph is null || arrow is null) return null;
            const double H = 14;
            // A zero-height glyph would divide by zero, so the aspect falls back to 1 and the
            // glyph is drawn square.
            double glyphAspect = glyph.size.Height > 0 ? glyph.size.Width / glyph.size.Height : 1d;
            double glyphWidth = H * glyphAspect;
            var glyphRect = new Rect(0, 0, glyphWidth, H);
            double arrowSize = H * 0.82;
            double gap = H * 0.16;
            // The arrow is 82% of the height, sits after a gap of 16% of the height, and is
            // vertically centered. For example, a 20×10 glyph is drawn 28 wide, and the arrow is
            // placed at x 30.24, y 1.26, with a size of 11.48.
            var arrowRect = new Rect(glyphWidth + gap, (H - arrowSize) / 2, arrowSize, arrowSize);
            // The canvas ends at the arrow's right edge. For the example above that is 41.72×14,
            // and the result is template-rendered so showTrailingGlyph's tint applies.
            return ImageRenderer.render(new Size(arrowRect.Right, H), context =>
            {
                context.draw(glyph, glyphRect, 1d);
                context.draw(arrow, arrowRect, 1d);
            }).withRenderingMode(true);
        }

        /// <summary>
        /// Builds the subview tree once. The hidden and visibility flags set here are the same
        /// initial states that prepareForReuse restores for each new line.
        /// </summary>
        public AnnouncementCell()
        {
            containerView = new AEView();
            // rounded corners + a gray border in both themes, so the
            // notification reads as a pill rather than a full-width bar
            containerShape = new Border
            {
                BorderThickness = new(1),
            };
            // Without this, the full-size border would intercept taps intended for the text links,
            // file pill and video tiles above it.
            containerShape.IsHitTestVisible = false;
            iconView = new ImageView
            {
                contentMode = ImageView.ContentMode.scaleAspectFit,
            };
            contactAvatarView = new ImageView
            {
                contentMode = ImageView.ContentMode.scaleAspectFill,
            };
            announcementTextView = new AttributedLabel
            {
                numberOfLines = 0,
            };
            inlineImageView = new ImageView
            {
                contentMode = ImageView.ContentMode.scaleAspectFit,
            };
            trailingIconView = new ImageView
            {
                contentMode = ImageView.ContentMode.scaleAspectFit,
            };
            trailingAspect = 1;
            fileAttachmentView = new AEView();
            fileIconView = new ImageView
            {
                contentMode = ImageView.ContentMode.scaleAspectFit,
            };
            fileNameLabel = new Label();
            timeLabel = new Label();

            containerView.addSubview(containerShape);
            addSubview(containerView);
            containerView.addSubview(iconView);
            contactAvatarView.isHidden = true;
            containerView.addSubview(contactAvatarView);
            // Link taps inside the announcement text, including the fallback URL text from
            // showRawURL, open through ApplicationDaltalia.
            announcementTextView.onLink = linkURL => { ApplicationDaltalia.openDaltalia(linkURL, announcementTextView); };
            containerView.addSubview(announcementTextView);
            inlineImageView.isHidden = true;
            containerView.addSubview(inlineImageView);
            trailingIconView.isHidden = true;
            containerView.addSubview(trailingIconView);
            fileAttachmentView.isHidden = true;
            containerView.addSubview(fileAttachmentView);
            fileAttachmentView.addSubview(fileIconView);
            fileAttachmentView.addSubview(fileNameLabel);
            // Only the primary file pill uses this action. The extra file tiles register their own
            // actions.
            fileAttachmentView.addAction(primaryFileTapped);
            // Added to the cell rather than containerView, so swiping the pill sideways does not
            // move the time. It starts invisible until load decides its alpha.
            timeLabel.alpha = 0;
            addSubview(timeLabel);

            colorSubviews();
            // Brushes are created from the current Theme values at call time, so a theme change
            // recreates them. layoutSubviews also rebuilds the label pens from theme colors, which
            // is why a relayout follows.
            ActualThemeChanged += (_, _) =>
            {
                colorSubviews();
                setNeedsLayout();
            };
        }

        public void colorSubviews()
        {
            containerShape.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Theme.backControl);
            // The border is 50% gray at 30% alpha, which gives the same outline in light and dark
            // themes.
            containerShape.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(ColorAcheron.alpha(ColorAcheron.rgb(0x808080), 0.3));
            iconView.tintColor = Theme.textTitle;
            fileAttachmentView.backgroundColor = Theme.filePillBackground;
        }

        /// <summary>
        /// Called only from load. Stopping the video comes first, so the player element is released
        /// before its tile leaves with extraImageViews. Clearing the lists also makes pending
        /// callbacks for the old views fail their Contains checks.
        /// </summary>
        private void prepareForReuse()
        {
            stopVideo();
            // the table recycles this cell for other rows, so clear any swipe offset
            containerView.Translation = System.Numerics.Vector3.Zero;
            timeLabel.Translation = System.Numerics.Vector3.Zero;
            // Cancels the previous primary image's prefetch before imageURL is cleared, because
            // the URL is needed to identify it.
            if (imageURL is not null) ImageLoadingManager.shared.cancelPrefetching([imageURL]);
            inlineImageView.image = null;
            inlineImageView.isHidden = true;
            contactAvatarView.image = null;
            contactAvatarView.isHidden = true;
            iconView.isHidden = false;
            announcementTextView.isHidden = false;
            fileAttachmentView.isHidden = true;
            // Undoes configurePrimaryFile, which switches the icon to aspect-fill with no tint for
            // thumbnails.
            fileIconView.contentMode = ImageView.ContentMode.scaleAspectFit;
            fileIconView.tintColor = Theme.textTitle;
            fileIconView.image = null;
            fileThumbnailURL = null;
            imageURL = null;
            fileURL = null;
            foreach (var imageView in extraImageViews) imageView.removeFromSuperview();
            extraImageViews.Clear();
            foreach (var fileView in extraFileViews) fileView.removeFromSuperview();
            extraFileViews.Clear();
            foreach (var playerView in audioPlayerViews) playerView.removeFromSuperview();
            audioPlayerViews.Clear();
        }

        private void imageDidLoad()
        {
            // Height depends on the loaded images, because measure skips views whose image is
            // still null.
            setNeedsLayout();

            // This cell changes its own height once its image decodes; ask the
            // owning table to lay out its rows again.
            tableView?.setNeedsLayout();
        }

        /// <summary>Render a URL as a tappable, underlined link. This is used for
        /// image embeds whose image fails to load.</summary>
        private void showRawURL(Uri url)
        {
            inlineImageView.image = null;
            inlineImageView.isHidden = true;
            announcementTextView.isHidden = false;
            // The displayed text is percent-decoded for readability, while the link attribute
            // keeps the original URL.
            string displayText = Uri.UnescapeDataString(url.ToString());
            var linkAttributes = new TextAttributes
            {
                font = FontDaltalia.regular(14 * Units.S),
                // plum blended slightly towards white so the link is more legible
                color = ColorAcheron.blend(ColorMitra.mitraPlum, ColorAcheron.white, 0.2),
                underline = true,
                link = url,
                paragraph = new ParagraphStyle { alignment = Alignment.center },
            };
            announcementTextView.attributedText = new(displayText, linkAttributes);
            // Swapping an image for a line of text changes the pill's height, so the same relayout
            // path as a loaded image is used.
            imageDidLoad();
        }

        /// <summary>Load an image embed, falling back to a tappable URL if the image
        /// fails to load. <paramref name="alsoShowText"/> keeps
        /// <paramref name="textContent"/> visible alongside the image.</summary>
        private void loadImageWithFallback(Uri url, bool alsoShowText = false, AttributedString? textContent = null)
        {
            // Recorded before the load starts, so the callback can tell whether it still matches
            // this cell's current line.
            imageURL = url;
            inlineImageView.isHidden = false;
            if (alsoShowText && textContent is not null)
            {
                announcementTextView.isHidden = false;
                announcementTextView.attributedText = textContent;
            }
            else
            {
                announcementTextView.isHidden = true;
            }
            ImageLoadingManager.shared.loadImage(url, ImageLoadingManager.Priority.normal, false, image =>
            {
                // Either prepareForReuse cleared imageURL or a later load replaced it, so this
                // result belongs to a line no longer shown.
                if (imageURL != url) return;
                if (image is not null)
                {
                    inlineImageView.image = image;
                    imageDidLoad();
                }
                else
                {
                    // A failed load leaves the URL visible and tappable instead of an empty gap.
                    showRawURL(url);
                }
            });
        }

        private static string? mediaSignPath(Uri url)
        {
            // Only URLs whose path ends in /media/sign carry a path that must be signed first. For
            // a query of path=x the result is x. A missing path parameter gives null, which sends
            // the URL to the player unchanged.
            if (!url.AbsolutePath.EndsWith("/media/sign")) return null;
            return HttpUtility.ParseQueryString(url.Query)["path"];
        }

        private void addExtraImageView(Uri url)
        {
            var imageView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
            containerView.addSubview(imageView);
            // Registered before loading, so the callback's membership test passes unless a reuse
            // intervened.
            extraImageViews.Add(imageView);
            ImageLoadingManager.shared.loadImage(url, ImageLoadingManager.Priority.normal, false, image =>
            {
                if (!extraImageViews.Contains(imageView)) return;
                // On failure the image becomes null, and measure and layoutSubviews then skip this
                // view, so it takes no space.
                imageView.image = image;
                imageDidLoad();
            });
        }

        private void configurePrimaryFile((Uri url, string filename, string ext) file)
        {
            fileURL = file.url;
            fileAttachmentView.isHidden = false;
            // Thumbnails fill the icon square and show in their own colors. prepareForReuse
            // restores aspect-fit and the title tint.
            fileIconView.contentMode = ImageView.ContentMode.scaleAspectFill;
            fileIconView.tintColor = null;
            var thumbnailSize = new Size(Units.s(48), Units.s(48));
            // The extension-based placeholder shows at once, so the pill never appears blank while
            // the thumbnail loads.
            fileIconView.image = AttachmentPlaceholder.image(file.ext, thumbnailSize);
            fileNameLabel.text = file.filename;
            var url = file.url;
            fileThumbnailURL = url;
            AttachmentThumbnailLoader.shared.loadThumbnail(url, thumbnailSize, thumb =>
            {
                // The thumbnail is kept only if this pill still shows the same file, and a failed
                // thumbnail leaves the placeholder in place.
                if (fileThumbnailURL != url || thumb is null) return;
                fileIconView.image = thumb;
            });
        }

        private void primaryFileTapped()
        {
            // Previews only the primary file, and does nothing if no file was configured.
            if (fileURL is Uri url) AttachmentPreview.present([url], default);
        }

        private void addExtraFileView((Uri url, string filename, string ext) file)
        {
            var tile = new FileTile(file.url);
            // A 10% blend towards the bold text color separates the tile from the popup background
            // in either theme.
            tile.backgroundColor = ColorAcheron.blend(Theme.backPopup, Theme.textBold, 0.1);
            var thumbnailSize = new Size(Units.s(48), Units.s(48));
            tile.icon.image = AttachmentPlaceholder.image(file.ext, thumbnailSize);
            tile.label.text = file.filename;
            // Each tile captures its own URL, so tapping any tile previews that tile's file.
            tile.addAction(() => { AttachmentPreview.present([tile.url], default); });
            containerView.addSubview(tile);
            extraFileViews.Add(tile);
            AttachmentThumbnailLoader.shared.loadThumbnail(file.url, thumbnailSize, thumb =>
            {
                // Membership in extraFileViews fails once prepareForReuse has cleared the list, so
                // a late thumbnail does not touch a recycled tile.
                if (thumb is null || !extraFileViews.Contains(tile)) return;
                tile.icon.image = thumb;
            });
        }

        /// <summary>A small tile for a non-primary file attachment: the extension placeholder
        /// immediately, swapped for the real thumbnail once it arrives, and tappable to
        /// preview like the primary file pill</summary>
        private sealed class FileTile : AEView
        {
            public readonly Uri url;
            public readonly ImageView icon = new()
            {
                contentMode = ImageView.ContentMode.scaleAspectFill,
            };
            public readonly Label label = new();

            public FileTile(Uri url)
            {
                this.url = url;
                addSubview(icon);
                addSubview(label);
            }

            public override void layoutSubviews()
            {
                // The pen is rebuilt on every layout so that the current theme's title color is
                // picked up.
                label.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle, alignment: Alignment.natural);
                icon.left(Units.s(10), width: Units.s(24), height: Units.s(24));
                icon.cornerRadius = Units.s(4);
                // The label starts 10 units after the icon and leaves 10 units at the right edge.
                // For example, a 200-wide tile at scale 1 puts the label at x 44 with a width of
                // 146.
                label.left(icon.trailingEdge + Units.s(10), width: width - icon.trailingEdge - Units.s(20), height: Units.s(44));
            }
        }

        /// <summary>A video embed shown as a tappable thumbnail that plays inline</summary>
        private sealed class VideoTile : ImageView
        {
            public readonly Uri url;
            private MediaPlayerElement? player;
            public readonly ImageView playIcon = new(ImageDaltalia.daltalia("play.circle.fill"))
            {
                contentMode = ImageView.ContentMode.scaleAspectFit,
            };

            /// <summary>
            /// The placeholder gives the tile a 16:9 size for measure before any thumbnail arrives.
            /// </summary>
            public VideoTile(Uri url, Image placeholder) : base(placeholder)
            {
                this.url = url;
                contentMode = ContentMode.scaleAspectFill;
                // Made hit-testable so the tap action added in addVideoView receives clicks on the
                // thumbnail.
                IsHitTestVisible = true;
                playIcon.tintColor = ColorAcheron.alpha(ColorAcheron.white, 0.85);
                addSubview(playIcon);
            }

            public void showPlayer(MediaPlayerElement element)
            {
                player = element;
                // Inserting at the play icon's index puts the video below the icon, so
                // setVideoPlaying can show the icon over a paused frame.
                insertSubview(element, Children.IndexOf(playIcon));
                setNeedsLayout();
            }

            public override void layoutSubviews()
            {
                base.layoutSubviews();
                // The player fills the whole tile, and its Uniform stretch letterboxes inside the
                // thumbnail's bounds.
                player?.topLeft(0, 0, width, height);
                playIcon.center(width: Units.s(36), height: Units.s(36));
            }
        }

        public void load(CallDelegate call, TranscriptLine line)
        {
            // Everything from the previous line is cleared before the new one is read, including
            // any playing video and media subviews.
            prepareForReuse();
            timeLabel.text = line.time?.transcriptTime ?? "";
            // The time label is visible only when the row does not reveal it by swiping and there
            // is a time to show. Swipe rows start invisible and are faded in by
            // updateTimestampReveal.
            timeLabel.alpha = revealsTimestampOnSwipe || timeLabel.text.Length == 0 ? 0 : 1;
            var type = line.announcementType ?? "Announcement";
            rawMessage = line.rawText ?? line.text;
            var text = line.text;
            var toolType = line.toolName;

            // join/leave/decline announcements carry the person's own number: show their
            // profile photo
            bool isPersonAnnouncement = new HashSet<string> { "joined", "left", "declined", "voicemail", "no_answer", "busy" }.Contains(line.rawAnnouncementType ?? "");
            // Avatar priority: the participant's photo for person events, then the line's phone
            // number, then the leading assistant, then the app icon. One of these is always shown,
            // replacing the generic icon.
            if (isPersonAnnouncement && line.participantPhone is string personPhone && personPhone.Length > 0)
            {
                contactAvatarView.image = Contact.profileImage(personPhone);
            }
            else if (line.phoneNumber is string linePhone)
            {
                contactAvatarView.image = Contact.profileImage(linePhone);
            }
            else if (leadingAssistant(call, line) is Assistant avatarAssistant)
            {
                contactAvatarView.image = AssistantAvatar.image(avatarAssistant.avatar, avatarAssistant.name, Units.s(24));
            }
            else
            {
                contactAvatarView.image = Daltalia.appIconImage;
            }
            contactAvatarView.isHidden = false;
            iconView.isHidden = true;

            // bothDirections wins over userInitiated. A raw text mentioning message_user_mixed
            // sets only bothDirections, even though it also contains message_user.
            bool bothDirections = toolType == "message_user_mixed" || rawMessage.Contains("message_user_mixed");
            bool userInitiated = !bothDirections && (toolType == "message_user" || toolType == "message_user_text"
                || rawMessage.Contains("message_user_text"));
            bool contactInitiated = toolType == "message_user_call" || rawMessage.Contains("message_user_call");
            bool outbound = type == "User Announcement";
            // unmute before mute: "unmuted" text contains "mute"
            bool unmute = toolType == "unmute_daltalia" || rawMessage.Contains("unmute_daltalia")
                || text.Contains("unmute", StringComparison.CurrentCultureIgnoreCase);
            bool mute = !unmute && (toolType == "mute_daltalia" || rawMessage.Contains("mute_daltalia")
                || text.Contains("mute", StringComparison.CurrentCultureIgnoreCase));
            // Keypad dialing is detected only from the tool name, never from the raw text.
            bool dialDigits = toolType == "dial_digits_via_keypad" || toolType == "dial_digits";

            // trailing decoration per announcement kind (only one ever applies): a transfer
            // shows the receiving assistant's avatar, otherwise a direction/tool glyph
            trailingIconView.image = null;
            // The state is reset first because the chain below sets at most one branch, and a
            // glyph left from the previous line would otherwise persist.
            trailingIconView.isHidden = true;
            trailingIconView.contentMode = ImageView.ContentMode.scaleAspectFit;
            trailingIsAvatar = false;
            trailingAspect = 1;
            // Branch order sets the priority. For example, a User Announcement with tool
            // message_user shows the outbound glyph, because outbound is tested before
            // userInitiated.
            if (line.rawAnnouncementType == "transfer" && line.toAssistant is Assistant transferTo)
            {
                showTrailingAvatar(AssistantAvatar.image(transferTo.avatar, transferTo.name, Units.s(24)));
            }
            else if (unmute)
                showTrailingGlyph(Image.named("Mic")?.withRenderingMode(true));
            else if (mute)
                showTrailingGlyph(Image.named("Mute")?.withRenderingMode(true));
            else if (outbound)
                showTrailingGlyph(outboundIcon.Value);
            else if (userInitiated)
                showTrailingGlyph(inboundIcon.Value);
            else if (bothDirections)
                showTrailingGlyph(mixedIcon.Value);
            else if (contactInitiated)
                showTrailingGlyph(Image.named("PhoneUp")?.withRenderingMode(true));
            else if (dialDigits)
                showTrailingGlyph(Image.named("Keypad")?.withRenderingMode(true));
            else if (!isPersonAnnouncement && line.participantPhone is string personTrailing && personTrailing.Length > 0
                && (StringDaltalia.toE164(personTrailing) ?? personTrailing) != (line.phoneNumber is null ? null : StringDaltalia.toE164(line.phoneNumber) ?? line.phoneNumber))
            { // a generic system announcement whose number isn't the primary one: show the person who triggered it
                // Both numbers are normalized to E.164 when conversion succeeds, so differently
                // formatted copies of one number compare equal. With no line phone number the
                // right side is null, so any non-empty participant number counts as different.
                showTrailingAvatar(Contact.profileImage(personTrailing));
            }

            // The line starts as a text-only pill showing the whole formatted text. The media
            // handling below replaces this only when something is found.
            imageURL = null;
            fileURL = null;
            inlineImageView.isHidden = true;
            fileAttachmentView.isHidden = true;
            announcementTextView.isHidden = false;
            announcementTextView.attributedText = parseFormattedText(text);
            var media = Message.extractEmbeddedMediaURLs(rawMessage);
            // extractEmbeddedMediaURLs reads the raw transcript (line.rawText), so media
            // links inside a tool's return value are caught too
            var imageURLs = media.imageURLs.Select(absoluteURL).OfType<Uri>().ToList();
            var audioURLs = new List<Uri>();
            var videoURLs = new List<Uri>();
            var fileEmbeds = new List<(Uri url, string filename, string ext)>();
            foreach (var embed in media.attachmentURLs)
            {
                if (absoluteURL(embed) is not Uri embedURL) continue;
                // Video and audio embeds get players; anything else becomes a file, keeping its
                // name and extension for the label and placeholder.
                switch (AttachmentKindMitra.from(embed))
                {
                    case AttachmentKind.video: videoURLs.Add(embedURL); break;
                    case AttachmentKind.audio: audioURLs.Add(embedURL); break;
                    default: fileEmbeds.Add((embedURL, AttachmentKindMitra.filename(embed), AttachmentKindMitra.extractExtension(embed))); break;
                }
            }

            {
                // This block's only job is logging detection, plus returning early. With no media,
                // a raw text that still looks URL-like has its first 600 characters logged, and
                // the text-only pill stays as set above.
                bool hasMedia = audioURLs.Count > 0 || videoURLs.Count > 0 || imageURLs.Count > 0
                    || fileEmbeds.Count > 0;
                if (hasMedia) MediaLog.log(MediaLog.Stage.detect, $"transcript type={type} tool={toolType ?? "-"} img={imageURLs.Count} vid={videoURLs.Count} aud={audioURLs.Count} file={fileEmbeds.Count}");
                else if (rawMessage.Contains("http") || rawMessage.Contains("/media/sign"))
                    MediaLog.log(MediaLog.Stage.detect, "transcript type=" + type + " NO media matched, raw: " + rawMessage.Substring(0, Math.Min(600, rawMessage.Length)));
                if (!hasMedia) return;
            }
            // Media markdown and the bracketed prompt are stripped. If nothing meaningful is left,
            // texts is null and the text view is hidden below.
            string visibleText = visibleAttachmentText(text);
            AttributedString? texts = visibleText.Length > 0 ? parseFormattedText(visibleText) : null;
            // Image-only lines use the fallback path for the first image, so a failed load shows
            // the URL. Further images are extras, which simply vanish if they fail.
            if (imageURLs.Count > 0 && audioURLs.Count == 0 && videoURLs.Count == 0 && fileEmbeds.Count == 0
                && texts is null)
            {
                loadImageWithFallback(imageURLs[0]);
                foreach (var imageURL in imageURLs.Skip(1)) addExtraImageView(imageURL);
                return;
            }
            // In the mixed case every image goes through addExtraImageView, so inlineImageView
            // stays hidden and no URL fallback applies. Placement order is fixed by
            // layoutSubviews: text, images with videos, audio, then files.
            if (texts is not null)
            {
                announcementTextView.isHidden = false;
                announcementTextView.attributedText = texts;
            }
            else
            {
                announcementTextView.isHidden = true;
            }
            foreach (var url in audioURLs) addAudioPlayerView(url);
            foreach (var url in videoURLs) addVideoView(url);
            foreach (var imageURL in imageURLs) addExtraImageView(imageURL);
            // The first file gets the pill with its thumbnail, and the remaining files become
            // smaller tiles below it.
            if (fileEmbeds.Count > 0) configurePrimaryFile(fileEmbeds[0]);
            foreach (var fileEmbed in fileEmbeds.Skip(1)) addExtraFileView(fileEmbed);
        }

        private void showTrailingAvatar(Image? image)
        {
            // trailingAspect stays at the 1 that load reset, so the avatar gets a square 24-unit
            // slot.
            trailingIconView.image = image;
            trailingIconView.contentMode = ImageView.ContentMode.scaleAspectFill;
            trailingIconView.isHidden = false;
            trailingIsAvatar = true;
        }

        private void showTrailingGlyph(Image? image)
        {
            trailingIconView.image = image;
            // The aspect is updated only for a real image with positive height. Otherwise the
            // square slot from load's reset remains.
            if (image is not null && image.size.Height > 0) trailingAspect = image.size.Width / image.size.Height;
            trailingIconView.tintColor = Theme.textTitle;
            trailingIconView.isHidden = false;
        }

        private static string visibleAttachmentText(string text)
        {
            // Starts from the text with media markdown removed, then cleans up the leftovers.
            var result = Message.stripMediaMarkdown(text);
            // drop an embedded bracketed instruction prompt
            result = Regex.Replace(
                result,
                @"(?is)\[(?=[^\]]*(?:just\s+the\s+URLs?|File/Image\s+Analysis))[^\]]*\]",
                "");
            // Removes lines made only of brackets, braces, parentheses, quotes, commas and
            // whitespace, such as a stray "}," left after stripping. The result is trimmed, so an
            // empty return means no visible text.
            return Regex.Replace(result, @"(?m)^\s*[\(\)\[\]\{\}\"",]*\s*$", "").Trim();
        }

        private void addAudioPlayerView(Uri url)
        {
            var playerView = new CompactAudioPlayerView();
            containerView.addSubview(playerView);
            // The view joins the layout at once with a fixed 68-unit height, even before its
            // source is known.
            audioPlayerViews.Add(playerView);
            // resolve a signed media path first before handing it to the player
            if (mediaSignPath(url) is string path)
            {
                // The player needs the resolved URL. If signing fails the callback returns, and
                // the card stays unconfigured.
                DaltaliaAPI.signMediaURL(path, resolved =>
                {
                    if (resolved is null) return;
                    // The signing callback is not assumed to run on the main thread, so
                    // configuring the view is dispatched there.
                    DispatchQueue.main.@async(() => playerView.configure(resolved));
                });
            }
            else
            {
                playerView.configure(url);
            }
        }

        private void addVideoView(Uri url)
        {
            // A dark 320×180 frame gives the tile a 16:9 size and a visible body until the
            // thumbnail loads.
            var placeholder = ImageRenderer.render(new Size(320, 180), context => context.fill(new Rect(0, 0, 320, 180), ColorAcheron.rgb(0x262626), 0));
            var tile = new VideoTile(url, placeholder);
            tile.addAction(() => { videoTapped(tile); });
            containerView.addSubview(tile);
            // Kept in extraImageViews so the tile is sized and positioned like an image.
            // prepareForReuse removes it together with the images.
            extraImageViews.Add(tile);
            AttachmentThumbnailLoader.shared.loadThumbnail(url, new Size(400, 400), thumbnail =>
            {
                // A recycled cell no longer lists this tile, so a late thumbnail is ignored.
                if (thumbnail is null || !extraImageViews.Contains(tile)) return;
                tile.image = thumbnail;
                imageDidLoad();
            });
        }

        private void videoTapped(VideoTile host)
        {
            // A tap on the tile already holding a player toggles between pause and play without
            // rebuilding anything.
            if (videoHostView == host && videoPlayer is MediaPlayer existing)
            {
                if (videoPlaying) existing.Pause(); else existing.Play();
                setVideoPlaying(!videoPlaying);
                return;
            }
            stopVideo();
            // The host is set before signing, so a reuse or a tap on another tile changes
            // videoHostView and makes the pending start give up.
            videoHostView = host;
            MediaLog.log(MediaLog.Stage.video, "inline play (transcript) " + MediaLog.brief(host.url));
            // resolve a signed media path first before handing it to the player
            if (mediaSignPath(host.url) is string path)
            {
                DaltaliaAPI.signMediaURL(path, resolved => { if (resolved is not null) startVideoPlayback(host, resolved); });
            }
            else
            {
                startVideoPlayback(host, host.url);
            }
        }

        private void startVideoPlayback(VideoTile host, Uri resolved)
        {
            DispatchQueue.main.@async(() =>
            {
                // The start is abandoned if another tile took over or a player already exists. For
                // example, a second tap during signing stops and restarts the request; the first
                // callback then builds the player and the second finds one already present.
                if (videoHostView != host || videoPlayer is not null) return;
                var player = new MediaPlayer { Source = Windows.Media.Core.MediaSource.CreateFromUri(resolved) };
                // Transport controls are off and the element ignores hits, so taps reach the tile
                // and go through videoTapped's toggle.
                var element = new MediaPlayerElement { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform, AreTransportControlsEnabled = false, IsHitTestVisible = false };
                element.attach(player);
                host.showPlayer(element);
                videoPlayer = player;
                videoPlayerElement = element;
                // MediaEnded is raised by the player, so handling is moved to the main queue
                // before views are touched.
                player.MediaEnded += (_, _) => DispatchQueue.main.@async(transcriptVideoFinished);
                player.Play();
                setVideoPlaying(true);
            });
        }

        private void setVideoPlaying(bool playing)
        {
            videoPlaying = playing;
            // The play icon is visible exactly when the video is not playing.
            if (videoHostView is not null) videoHostView.playIcon.isHidden = playing;
        }

        private void transcriptVideoFinished()
        {
            if (videoPlayer is null) return;
            // Rewinding and pausing at the end lets the next tap replay from the start through
            // videoTapped's toggle branch.
            videoPlayer.PlaybackSession.Position = TimeSpan.Zero;
            videoPlayer.Pause();
            setVideoPlaying(false);
        }

        private void stopVideo()
        {
            // With no player nothing was started, so only a pending host is forgotten.
            if (videoPlayer is null)
            {
                videoHostView = null;
                videoPlaying = false;
                return;
            }
            // The player is paused before the element is released, then everything is cleared, so
            // a later tap builds a fresh player.
            videoPlayer.Pause();
            videoPlayerElement?.release();
            videoPlayerElement?.removeFromSuperview();
            // Restores the play icon on the tile that is losing its player.
            if (videoHostView is not null) videoHostView.playIcon.isHidden = false;
            videoPlayer = null;
            videoPlayerElement = null;
            videoHostView = null;
            videoPlaying = false;
        }

        /// <summary>Unescape a JSON-encoded URL string that came out of the announcement</summary>
        private static string unescapeURLString(string urlString)
        {
            try { return JsonSerializer.Deserialize<string>("\"" + urlString.Replace("\"", "\\\"") + "\"") ?? urlString; }
            catch (JsonException) { return urlString.Replace("\\/", "/"); }
        }

        /// <summary>
        /// Returns null rather than throwing, so load can filter out unparseable embeds with
        /// OfType.
        /// </summary>
        private static Uri? absoluteURL(string urlString) =>
            Uri.TryCreate(unescapeURLString(urlString), UriKind.Absolute, out var url) ? url : null;

        private static AttributedString parseFormattedText(string text)
        {
            var textToProcess = text;
            // Strip out the tool call announcement prefix if present
            if (textToProcess.StartsWith("Tool Call Announcement: "))
            {
                // The prefix is removed, so tool announcements show only their message.
                textToProcess = textToProcess.Substring("Tool Call Announcement: ".Length);
            }

            // fix any escaped URL forward slashes
            textToProcess = textToProcess.Replace("\\/", "/");

            var style = new MessageTextProcessor.Style(
                Theme.textTitle,
                ColorMitra.mitraPlum,
                FontDaltalia.regular(14 * Units.S),
                FontDaltalia.medium(15 * Units.S),
                true
            );
            // Announcements are always centered. The style supplies the title color and regular
            // font for text, and plum with a medium font for its highlighted parts.
            return MessageTextProcessor.textViewText(textToProcess, style, Alignment.center);
        }

        public void updateTimestampReveal(double progress)
        {
            // Only swipe-reveal rows fade the time label. Other rows keep the alpha that load set.
            if (!revealsTimestampOnSwipe) return;
            TimestampHelper.applyReveal(timeLabel, progress, 60);
        }

        public void applyTimestampShift(double shift)
        {
            // Only the pill moves, while the time label stays fixed on the cell. prepareForReuse
            // zeroes this translation for the next line.
            TimestampHelper.applyBubbleShift(containerView, shift, 100, 160);
        }

        /// <summary>
        /// The primary image counts only while visible, followed by all extras including video
        /// tiles. This keeps measure and layout in the same order.
        /// </summary>
        private IEnumerable<ImageView> allImageViews =>
            (inlineImageView.isHidden ? Array.Empty<ImageView>() : new[] { inlineImageView }).Concat(extraImageViews);

        /// <summary>
        /// The primary pill comes first when visible, then the extra tiles. Both are laid out as
        /// 44-unit rows.
        /// </summary>
        private IEnumerable<AEView> allFileViews =>
            (fileAttachmentView.isHidden ? Array.Empty<AEView>() : new[] { fileAttachmentView }).Concat(extraFileViews);

        private sealed record Metrics(
            double iconSize,
            double iconSpacing,
            double trailingIconHeight,
            double trailingIconSize,
            double trailingIconSpacing,
            double maxContentWidth,
            Size textSize,
            double maxImageWidth,
            double maxImageHeight,
            double contentWidth,
            double contentHeight)
        {
            /// <summary>
            /// 8 units of padding above and below the content, with a minimum height of 40. For
            /// example, 18 units of text gives 40, and two 100-unit images with spacing give 226.
            /// </summary>
            public double containerHeight => Math.Max(Units.s(40), contentHeight + Units.s(16));
        }

        private static Size imageSize(Image image, double maxImageWidth, double maxImageHeight)
        {
            var aspect = image.size.Width / image.size.Height;
            // Landscape images fill the maximum width; others fill the maximum height. For
            // example, 400×200 with a 200×150 limit becomes 200×100, and 100×300 becomes 50×150.
            return aspect > 1 ? new(maxImageWidth, maxImageWidth / aspect) : new(maxImageHeight * aspect, maxImageHeight);
        }

        private Metrics measure(double width)
        {
            double contentSpacing = Units.s(10);
            double iconSize = iconView.isHidden ? 0 : Units.s(14);
            double iconSpacing = iconView.isHidden ? 0 : contentSpacing;
            // trailing decoration: fixed height, width derived from the glyph's natural aspect
            double trailingIconHeight = trailingIconView.isHidden ? 0 : (trailingIsAvatar ? Units.s(24) : Units.s(14));
            // For example, a glyph with aspect 2 gets a trailing width of 2 × s(14), while an
            // avatar gets 24 × 1.
            double trailingIconSize = trailingIconHeight * trailingAspect;
            double trailingIconSpacing = trailingIconView.isHidden ? 0 : contentSpacing;
            // Reserves 96 units of outer and padding space plus the leading icon and trailing
            // decoration. For example, at scale 1 a 400-wide row with a 14-wide glyph leaves
            // 400-64-14-10-32 = 280.
            double maxContentWidth = width - Units.s(64) - iconSize - iconSpacing - trailingIconSize - trailingIconSpacing - Units.s(32);
            var textSize = announcementTextView.isHidden
                ? new Size(0, 0)
                : announcementTextView.sizeThatFits(maxContentWidth);
            var maxImageWidth = Math.Min(maxContentWidth, Units.s(200));
            var maxImageHeight = Units.s(150);
            var imageSizes = allImageViews
                .Where(view => view.image is not null)
                .Select(view => imageSize(view.image!, maxImageWidth, maxImageHeight))
                .ToList();
            // Heights of images with a loaded image are summed, with 10 units between them. Views
            // still waiting for an image add nothing.
            double imagesHeight = imageSizes.Sum(size => size.Height) + (contentSpacing * Math.Max(0, imageSizes.Count - 1));
            double imagesWidth = imageSizes.Count == 0 ? 0 : imageSizes.Max(size => size.Width);
            int fileTileCount = allFileViews.Count();
            double filesHeight = (fileTileCount * Units.s(44)) + (contentSpacing * Math.Max(0, fileTileCount - 1));
            double audioHeight = audioPlayerViews.Count * Units.s(68) + contentSpacing * Math.Max(0, audioPlayerViews.Count - 1);
            // Only non-empty sections are stacked, so the spacing appears between sections and
            // never before the first one.
            var stackedHeights = new[] { textSize.Height, imagesHeight, audioHeight, filesHeight }
                .Where(height => height > 0)
                .ToArray();
            double contentHeight = 0;
            foreach (double height in stackedHeights)
            {
                if (contentHeight > 0) contentHeight += contentSpacing;
                contentHeight += height;
            }
            // Files and audio stretch the content column to its full width. Otherwise the widest
            // text or image sets it, with a 50-unit minimum.
            double contentWidth = new[] { textSize.Width, imagesWidth, fileTileCount == 0 && audioPlayerViews.Count == 0 ? 0 : maxContentWidth, Units.s(50) }.Max();
            return new(iconSize, iconSpacing, trailingIconHeight, trailingIconSize, trailingIconSpacing, maxContentWidth, textSize, maxImageWidth, maxImageHeight, contentWidth, contentHeight);
        }

        public double sizeThatFits(double width)
        {
            var metrics = measure(width);
            // The row is 28 units taller than the pill, which layoutSubviews places at the top.
            return metrics.containerHeight + Units.s(28);
        }

        public override void layoutSubviews()
        {
            // Pens are rebuilt on every layout so that theme changes reach the file name and time
            // labels.
            fileNameLabel.pen = new(FontDaltalia.medium(13 * Units.S), Theme.textTitle, alignment: Alignment.natural);
            timeLabel.pen = new(FontDaltalia.regular(11 * Units.S), Theme.textTimestamp, alignment: Alignment.natural);
            // Measuring here with the same width as sizeThatFits keeps the placement consistent
            // with the height the table was given.
            var metrics = measure(width);
            var horizontalPadding = Units.s(16);
            double contentSpacing = Units.s(10);
            double avatarSize = Units.s(24);
            // container grows to fit its content (transfer card's receiving-assistant avatar,
            // file attachments, multiple inline images)
            double contentWidth = (contactAvatarView.isHidden ? 0 : avatarSize + Units.s(12))
                + metrics.iconSize + metrics.iconSpacing + metrics.contentWidth + metrics.trailingIconSpacing + metrics.trailingIconSize + horizontalPadding * 2;
            // The pill's width wraps its content rather than spanning the row.
            containerView.top(0, height: metrics.containerHeight, width: contentWidth);
            containerShape.topLeft(0, 0, contentWidth, metrics.containerHeight);
            containerShape.CornerRadius = new(Units.s(12));

            double iconLeft = contactAvatarView.isHidden ? horizontalPadding : horizontalPadding + avatarSize + Units.s(12);
            contactAvatarView.left(horizontalPadding, width: avatarSize, height: avatarSize);
            contactAvatarView.cornerRadius = Units.s(12);
            iconView.left(iconLeft, width: metrics.iconSize, height: metrics.iconSize);
            double x = iconLeft + metrics.iconSize + metrics.iconSpacing;
            // Content is vertically centered in the pill. For example, 18 units of text in a
            // 40-unit pill starts at 11.
            double contentTop = (metrics.containerHeight - metrics.contentHeight) / 2;
            if (!announcementTextView.isHidden && metrics.textSize.Height > 0)
            {
                announcementTextView.topLeft(x, contentTop, metrics.textSize.Width, metrics.textSize.Height);
                contentTop += metrics.textSize.Height + contentSpacing;
            }
            foreach (var imageView in allImageViews)
            {
                if (imageView.image is not Image image) continue;
                var size = imageSize(image, metrics.maxImageWidth, metrics.maxImageHeight);
                // Each image is centered horizontally within the content column, which may be
                // wider because of text or files.
                imageView.topLeft(x + (metrics.contentWidth - size.Width) / 2, contentTop, size.Width, size.Height);
                imageView.cornerRadius = Units.s(8);
                contentTop += size.Height + contentSpacing;
            }
            // Audio cards are capped at 260 units but never exceed the content column.
            var audioCardWidth = Math.Min(metrics.maxContentWidth, Units.s(260));
            foreach (var playerView in audioPlayerViews)
            {
                playerView.topLeft(x, contentTop, audioCardWidth, Units.s(68));
                playerView.cornerRadius = Units.s(12);
                contentTop += Units.s(68) + contentSpacing;
            }
            foreach (var fileView in allFileViews)
            {
                fileView.topLeft(x, contentTop, metrics.maxContentWidth, Units.s(44));
                fileView.cornerRadius = Units.s(8);
                contentTop += Units.s(44) + contentSpacing;
            }
            if (!fileAttachmentView.isHidden)
            {
                var paddingX = Units.s(10);
                var iconSize = Units.s(24);
                var nameSize = fileNameLabel.pen.size(fileNameLabel.text ?? "");
                // The pill fits icon, name and three paddings. With icon trailing edge 34 at scale
                // 1, the label width works out to exactly the name's width unless maxContentWidth
                // caps it.
                var pillWidth = Math.Min(metrics.maxContentWidth, iconSize + paddingX * 3 + nameSize.Width);
                fileIconView.left(paddingX, width: iconSize, height: iconSize);
                fileIconView.cornerRadius = Units.s(4);
                fileNameLabel.left(fileIconView.trailingEdge + paddingX, width: pillWidth - fileIconView.trailingEdge - paddingX * 2, height: Units.s(44));
            }
            // Placed just after the content column and vertically centered in the pill, using the
            // width and height from measure.
            trailingIconView.topLeft(x + metrics.contentWidth + metrics.trailingIconSpacing, (metrics.containerHeight - metrics.trailingIconHeight) / 2, width: metrics.trailingIconSize, height: metrics.trailingIconHeight);
            // A 12-unit radius on the 24-unit avatar makes it a circle, while glyphs keep square
            // corners.
            trailingIconView.cornerRadius = trailingIsAvatar ? Units.s(12) : 0;

            var timeSize = timeLabel.pen.size(timeLabel.text ?? "");
            timeLabel.bottomRight(dx: Units.s(-4), dy: Units.s(-11), width: timeSize.Width, height: timeSize.Height);
        }

        /// <summary>The assistant the announcement is about: for a transfer the assistant
        /// looked up by the line's (or the call's) assistant id, otherwise the line's own
        /// assistant</summary>
        private Assistant? leadingAssistant(CallDelegate call, TranscriptLine line)
        {
            if (line.rawAnnouncementType == "transfer")
            {
                // The line's own assistant id is used first, falling back to the call's. With
                // neither, no assistant is shown and load uses the app icon.
                string? id = line.assistantId ?? call.assistantId;
                return id is null ? null : Observers.assistants.assistant(id);
            }
            return line.assistant(call.assistantId);
        }

        /// <summary>
        /// Each composite glyph is built on first use and shared by every cell. It is null if its
        /// images are missing.
        /// </summary>
        private static readonly Lazy<Image?> outboundIcon = new(() => glyphArrowIcon("Bubble", "arrow.turn.right.up"));
        private static readonly Lazy<Image?> inboundIcon = new(() => glyphArrowIcon("Bubble", "arrow.turn.right.down"));
        private static readonly Lazy<Image?> mixedIcon = new(() => glyphArrowIcon("Waveform", "arrow.turn.right.down"));
    }
}

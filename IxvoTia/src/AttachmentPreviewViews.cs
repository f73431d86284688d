/*
 * Three attachment previews for a message bubble: a file row with a thumbnail and file name, an
 * image that loads behind a spinner, and a video thumbnail that can play inline. Each view shows a
 * placeholder, spinner or backdrop first and replaces it from an asynchronous load callback; the
 * file and video views hop to the main queue and compare the URL before applying a result. Each
 * has a nullable corners value whose setter requests layout, and layoutSubviews clips to it or
 * falls back to a fixed radius. The video view creates its media player lazily on first toggle and
 * inserts it above the thumbnail; stopPlayback tears it down.
 */
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using Windows.Foundation;

namespace IxvoTia
{
    public class AttachmentFileView : AEView
    {
        /// <summary>
        /// Setting this requests layout so the new clipping is applied; null means the default
        /// radius of s(16).
        /// </summary>
        public CornerRadius? corners
        {
            get => field;
            set { field = value; setNeedsLayout(); }
        }

        private readonly ImageView imageView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFill };
        private readonly Label nameLabel = new Label();
        /// <summary>
        /// URL from the last configure call; the thumbnail callback checks it to drop results for
        /// an older URL, and updateAppearance uses it to rebuild the placeholder.
        /// </summary>
        private string currentURLString;

        /// <summary>
        /// Placeholders and thumbnails are rendered at this size even though the image view is laid
        /// out at 36 by 36.
        /// </summary>
        private static readonly Size renderSize = new Size(320, 320);

        public AttachmentFileView(string urlString)
        {
            this.addSubview(imageView);
            this.addSubview(nameLabel);

            configure(urlString);
        }

        private void configure(string urlString)
        {
            currentURLString = urlString;
            nameLabel.text = AttachmentKindMitra.filename(urlString);

            var ext = AttachmentKindMitra.extractExtension(urlString);
            // The placeholder goes in first, so the view is never empty while loading and stays as
            // is when no thumbnail arrives.
            imageView.image = AttachmentPlaceholder.image(ext, renderSize);

            // A string that is not an absolute URI, such as a relative path, keeps the placeholder
            // and starts no request.
            if (!Uri.TryCreate(urlString, UriKind.Absolute, out var _))
            {
                return;
            }

            AttachmentThumbnailLoader.shared.loadThumbnail(new Uri(urlString), renderSize, thumb =>
            {
                // The image view is only touched on the main queue; a null thumbnail, or one that
                // arrives after currentURLString changed, leaves the current image alone.
                DispatchQueue.main.async(() =>
                {
                    if (currentURLString != urlString || thumb == null)
                    {
                        return;
                    }
                    imageView.image = thumb;
                });
            });
        }

        /// <summary>
        /// Rebuilds the placeholder and swaps it in only when the shown image has the same size,
        /// taking that as the sign the placeholder is still showing; a loaded thumbnail of a
        /// different size is kept.
        /// </summary>
        public void updateAppearance()
        {
            if (currentURLString == null)
            {
                return;
            }

            var ext = AttachmentKindMitra.extractExtension(currentURLString);
            var placeholder = AttachmentPlaceholder.image(ext, renderSize);
            if (imageView.image?.size == placeholder.size)
            {
                imageView.image = placeholder;
            }
        }

        public override void layoutSubviews()
        {
            if (corners is { } c)
            {
                ViewCorners.clipCorners(this, c);
            }
            else
            {
                this.cornerRadius = Units.s(16);
            }
            this.backgroundColor = Theme.backControl;

            // The icon sits 10 from the leading edge and the label runs from 56 to 12 before the
            // trailing edge, since 56 plus (width - 68) is width - 12.
            imageView.left(Units.s(10), 0, Units.s(36), Units.s(36));
            imageView.cornerRadius = Units.s(6);

            // The pen is rebuilt on every layout so font scale and theme colours follow their
            // current values.
            nameLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textTitle);
            nameLabel.left(Units.s(56), 0, this.width - Units.s(68), Units.s(36));
        }
    }

    public class AttachmentImageView : ImageView
    {
        public CornerRadius? corners
        {
            get => field;
            set { field = value; setNeedsLayout(); }
        }

        private readonly SpinnerView spinner;
        /// <summary>
        /// Invoked only after a successful network load, not on a cache hit or an error.
        /// </summary>
        public Action onImageLoaded;

        public AttachmentImageView(string urlString) : base()
        {
            spinner = new SpinnerView(SpinnerView.Size.medium);
            contentMode = ImageView.ContentMode.scaleAspectFill;
            this.backgroundColor = Theme.backControl;

            this.addSubview(spinner);
            loadImage(urlString);
        }

        /// <summary>
        /// Aspect-fits the loaded image into within and rounds up; for example 800x600 within
        /// 400x400 gives scale min(0.5, 0.667) = 0.5 and returns 400x300. With no image or a zero
        /// size it returns within unchanged.
        /// </summary>
        public Size fittedSize(Size within)
        {
            var img = image;
            if (img is not { } i || i.size.Width <= 0 || i.size.Height <= 0)
            {
                return within;
            }
            var scale = Math.Min(within.Width / i.size.Width, within.Height / i.size.Height);
            return new Size(Math.Ceiling(i.size.Width * scale), Math.Ceiling(i.size.Height * scale));
        }

        private void loadImage(string urlString)
        {
            // An unparsable URL shows the error icon straight away and never starts the spinner.
            if (!Uri.TryCreate(urlString, UriKind.Absolute, out var url))
            {
                showError();
                return;
            }

            // A cache hit sets the image synchronously and clears the backdrop; the spinner is
            // never started and onImageLoaded is not called.
            var cacheEntry = ImageCache.shared.getEntry(urlString);
            if (cacheEntry != null)
            {
                image = cacheEntry.image;
                this.backgroundColor = ColorAcheron.clear;
                return;
            }

            spinner.startAnimating();
            // The spinner stops in both outcomes; success clears the backdrop colour and notifies,
            // null shows the error icon.
            ImageLoadingManager.shared.loadImage(url, priority: ImageLoadingManager.Priority.high, completion: img =>
            {
                spinner.stopAnimating();
                if (img is { } loaded)
                {
                    image = loaded;
                    this.backgroundColor = ColorAcheron.clear;
                    onImageLoaded?.Invoke();
                }
                else
                {
                    showError();
                }
            });
        }

        /// <summary>
        /// Switches to aspect-fit so the icon is not cropped by the aspect-fill set in the
        /// constructor.
        /// </summary>
        private void showError()
        {
            image = ImageDaltalia.daltalia("exclamationmark.triangle");
            tintColor = Theme.textSubtle;
            contentMode = ImageView.ContentMode.scaleAspectFit;
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();

            if (corners is { } c)
            {
                ViewCorners.clipCorners(this, c);
            }
            else
            {
                this.cornerRadius = Units.s(16);
            }
            // The spinner stays 24 by 24, centred in the view.
            spinner.center(0, 0, Units.s(24), Units.s(24));
        }
    }

    public class AttachmentVideoView : AEView
    {
        public CornerRadius? corners
        {
            get => field;
            set { field = value; setNeedsLayout(); }
        }

        /// <summary>
        /// Public, so callers can reach the thumbnail; layout sizes it differently for placeholder
        /// and real thumbnail.
        /// </summary>
        public readonly ImageView imageView = new ImageView();
        private readonly ImageView playButton = new ImageView(ImageDaltalia.daltalia("play.circle.fill")) { contentMode = ImageView.ContentMode.scaleAspectFit };
        /// <summary>
        /// Decides which edge a fitted thumbnail hugs: the right edge for trailing, the left
        /// otherwise.
        /// </summary>
        private readonly BubblePositionHelper.Side side;
        private readonly string urlString;
        private static readonly Size renderSize = new Size(600, 600);
        /// <summary>
        /// Separates a loaded thumbnail from the placeholder; layout and updateAppearance branch on
        /// it.
        /// </summary>
        private bool hasRealThumbnail;

        /// <summary>
        /// Null until the first togglePlayback has resolved the URL; once set, toggles only pause
        /// and resume it.
        /// </summary>
        private Windows.Media.Playback.MediaPlayer player;
        private Microsoft.UI.Xaml.Controls.MediaPlayerElement playerElement;
        private bool isPlaying;

        public AttachmentVideoView(string urlString, BubblePositionHelper.Side side)
        {
            this.side = side;
            this.urlString = urlString;

            this.addSubview(imageView);
            playButton.tintColor = ColorAcheron.white;
            this.addSubview(playButton);

            showPlaceholder();
            loadThumbnail();
        }

        /// <summary>
        /// The placeholder fills the whole view with aspect-fill; clearing the flag makes layout
        /// stretch imageView to the bounds.
        /// </summary>
        private void showPlaceholder()
        {
            imageView.image = AttachmentPlaceholder.image(AttachmentKindMitra.extractExtension(urlString), renderSize);
            imageView.contentMode = ImageView.ContentMode.scaleAspectFill;
            hasRealThumbnail = false;
            setNeedsLayout();
        }

        /// <summary>
        /// Aspect-fit plus the flag makes layout shrink imageView to the thumbnail's proportions.
        /// </summary>
        private void showThumbnail(Acheron.Image thumb)
        {
            imageView.image = thumb;
            imageView.contentMode = ImageView.ContentMode.scaleAspectFit;
            hasRealThumbnail = true;
            setNeedsLayout();
        }

        private void loadThumbnail()
        {
            // Checks run in order: a cached image wins, a URL marked failed keeps the placeholder
            // without a new request, and an unparsable URL does nothing.
            var cached = ImageCache.shared.getEntry(urlString)?.image;
            if (cached != null)
            {
                MediaLog.log(MediaLog.Stage.video, "thumb cache hit " + MediaLog.brief(urlString));
                showThumbnail(cached);
                return;
            }
            if (ImageCache.shared.isFailed(urlString))
            {
                MediaLog.log(MediaLog.Stage.video, "skip (recently failed) " + MediaLog.brief(urlString));
                return;
            }
            if (!Uri.TryCreate(urlString, UriKind.Absolute, out var _))
            {
                return;
            }

            MediaLog.log(MediaLog.Stage.video, "resolve " + MediaLog.brief(urlString));
            var requested = urlString;
            AttachmentThumbnailLoader.shared.loadThumbnail(new Uri(urlString), renderSize, thumb =>
            {
                // On the main queue a null result marks the URL failed in the shared cache so
                // later views skip it, and a success is cached under the requested URL so later
                // views hit the cache.
                DispatchQueue.main.async(() =>
                {
                    if (thumb == null)
                    {
                        MediaLog.log(MediaLog.Stage.video, "thumb FAIL " + MediaLog.brief(requested));
                        ImageCache.shared.markFailed(requested);
                        return;
                    }
                    ImageCache.shared.setImage(thumb, thumb.size, requested);
                    MediaLog.log(MediaLog.Stage.video, $"thumb OK {MediaLog.brief(requested)} {(int)thumb.size.Width}x{(int)thumb.size.Height}");
                    if (urlString == requested)
                    {
                        showThumbnail(thumb);
                    }
                });
            });
        }

        public void updateAppearance()
        {
            if (!hasRealThumbnail)
            {
                showPlaceholder();
            }
        }

        /// <summary>
        /// The point must be in this view's coordinates, the space in which playButton's frame is
        /// laid out.
        /// </summary>
        public bool isPlayButtonHit(Point point)
        {
            return playButton.frame.Contains(point);
        }

        /// <summary>
        /// With a player already built this only flips pause and play; otherwise the URL is
        /// resolved first and the player is built on the main queue.
        /// </summary>
        public void togglePlayback()
        {
            if (player is { } p)
            {
                if (isPlaying)
                {
                    p.Pause();
                }
                else
                {
                    p.Play();
                }
                setPlaying(!isPlaying);
                return;
            }

            MediaLog.log(MediaLog.Stage.video, "inline play " + MediaLog.brief(urlString));
            Attachment.resolveURL(urlString, resolvedURL =>
            {
                DispatchQueue.main.async(() =>
                {
                    // Guards against two taps made before resolution finishes: the first callback
                    // builds the player and later ones return.
                    if (player != null)
                    {
                        return;
                    }
                    var mediaPlayer = new Windows.Media.Playback.MediaPlayer
                    {
                        Source = Windows.Media.Core.MediaSource.CreateFromUri(resolvedURL)
                    };
                    // Transport controls and hit testing are off, so the element only shows video
                    // and touches pass through it.
                    var element = new Microsoft.UI.Xaml.Controls.MediaPlayerElement
                    {
                        Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
                        AreTransportControlsEnabled = false,
                        IsHitTestVisible = false
                    };
                    MediaPlayerElementAcheron.attach(element, mediaPlayer);
                    // Placed directly above imageView; playButton was added after imageView, so
                    // the video covers the thumbnail but stays under the button.
                    this.insertSubview(element, this.subviews.IndexOf(imageView) + 1);
                    // MediaEnded is handled by hopping to the main queue before changing player
                    // state.
                    mediaPlayer.MediaEnded += (_, _) => DispatchQueue.main.async(() => playbackFinished());
                    player = mediaPlayer;
                    playerElement = element;
                    setNeedsLayout();
                    mediaPlayer.Play();
                    setPlaying(true);
                });
            });
        }

        /// <summary>
        /// Releases the element and drops the player; the next toggle resolves the URL again and
        /// builds a new one.
        /// </summary>
        public void stopPlayback()
        {
            if (player == null)
            {
                return;
            }
            player.Pause();
            playerElement?.release();
            playerElement?.removeFromSuperview();
            player = null;
            playerElement = null;
            setPlaying(false);
        }

        /// <summary>
        /// The play button is hidden while playing and shown again when paused or stopped.
        /// </summary>
        private void setPlaying(bool playing)
        {
            isPlaying = playing;
            playButton.isHidden = playing;
        }

        /// <summary>
        /// Rewinds to the start and pauses, keeping the player so a later toggle replays without
        /// resolving again.
        /// </summary>
        private void playbackFinished()
        {
            if (player == null)
            {
                return;
            }
            player.PlaybackSession.Position = TimeSpan.Zero;
            player.Pause();
            setPlaying(false);
        }

        public override void layoutSubviews()
        {
            if (corners is { } c)
            {
                ViewCorners.clipCorners(this, c);
            }
            else
            {
                this.cornerRadius = Units.s(16);
            }

            // A real thumbnail is fitted; for example bounds 300x200 and a 600x300 image give
            // scale min(0.5, 0.667) = 0.5, so 300x150 pinned to one side. The placeholder fills
            // the bounds.
            if (hasRealThumbnail && imageView.image is { } img && img.size.Width > 0 && img.size.Height > 0)
            {
                var scale = Math.Min(this.width / img.size.Width, this.height / img.size.Height);
                var w = img.size.Width * scale;
                var h = img.size.Height * scale;
                if (side == BubblePositionHelper.Side.trailing)
                {
                    imageView.right(0, 0, w, h);
                }
                else
                {
                    imageView.left(0, 0, w, h);
                }
            }
            else
            {
                imageView.topLeft(0, 0, this.width, this.height);
            }

            // The video element copies imageView's frame so playback covers exactly the thumbnail
            // area.
            if (playerElement is { } element)
            {
                element.topLeft(imageView.leadingEdge, imageView.topEdge, imageView.width, imageView.height);
            }

            // The 52-point button is centred on imageView rather than on the whole view.
            var btnSize = Units.s(52);
            playButton.topLeft(imageView.leadingEdge + imageView.width / 2 - btnSize / 2, imageView.topEdge + imageView.height / 2 - btnSize / 2, btnSize, btnSize);
        }
    }
}

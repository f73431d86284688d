/*
 * Shows memory sources and folders as table rows. KnowledgeSourceCell draws a source as one of
 * four row kinds: a text row with icon, title and subtitle, a media preview, an inline audio
 * player, or a fallback text block. FolderCell draws a name and a count line. The static rowHeight
 * predicts a row's height from the source alone. It uses the same kind classification as configure
 * and a shared per-URL height cache that the image-fitting code fills in, so that prediction and
 * layout agree. Because cells are reused, every async load records its URL in a field and checks
 * it again before touching views. When a loaded image changes the height, onImageLoaded tells the
 * owner to reload the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Acheron;
using Windows.Foundation;

namespace IxvoTia;

public class KnowledgeSourceCell : DMTableViewCell
{
    /// <summary>
    /// The text kind is the icon, title and subtitle row; media is an image, video or file preview;
    /// audio is the compact player; fallback shows the subtitle as plain text when a preview can't
    /// be shown.
    /// </summary>
    enum Kind
    {
        text,
        media,
        audio,
        fallback
    }

    // Persisted across launches.
    static readonly Dictionary<string, double> cachedRowHeights = new Dictionary<string, double>(
        (UserDefaults.standard.dictionary("KnowledgeSourceCell.rowHeights") ?? new Dictionary<string, object>())
            .Where(pair => pair.Value is double || pair.Value is long)
            .ToDictionary(pair => pair.Key, pair => Convert.ToDouble(pair.Value))
    );

    /// <summary>
    /// A missing key reads as 0, and a height within half a point of the stored value is ignored.
    /// Each real change rewrites the whole dictionary to user defaults.
    /// </summary>
    static void setCachedRowHeight(double height, string key)
    {
        if (Math.Abs(cachedRowHeights.GetValueOrDefault(key) - height) <= 0.5)
        {
            return;
        }
        cachedRowHeights[key] = height;
        UserDefaults.standard.set(cachedRowHeights.ToDictionary(pair => pair.Key, pair => (object)pair.Value), "KnowledgeSourceCell.rowHeights");
    }

    public readonly ImageView iconView;
    public readonly Label titleLabel;
    public readonly Label subtitleLabel;
    readonly ImageView memoryImageView;
    readonly ImageView videoPlayOverlay;
    readonly CompactAudioPlayerView audioPlayerView;
    readonly Label fallbackLabel;
    public readonly ImageView selectCircle;
    string currentImageURL;
    string currentVideoURL;
    string currentAudioURL;
    string currentFileURL;
    string currentFaviconURL;
    KnowledgeSource source;
    double imageHeight;
    public Action onImageLoaded;
    bool _isInSelectionMode;

    /// <summary>
    /// Turning selection on disables the audio player's interaction so that taps reach the row and
    /// not the player. The early return keeps the circle transition from rerunning when the value
    /// is unchanged.
    /// </summary>
    public bool isInSelectionMode
    {
        get => _isInSelectionMode;
        set
        {
            if (_isInSelectionMode == value)
            {
                return;
            }

            _isInSelectionMode = value;
            audioPlayerView.isUserInteractionEnabled = !value;
            MemorySelectCircle.transition(this, selectCircle, value);
        }
    }

    /// <summary>
    /// Unlike isInSelectionMode, this applies the circle state on every set, even when the value is
    /// unchanged.
    /// </summary>
    public bool isMemorySelected
    {
        get => _isMemorySelected;
        set
        {
            _isMemorySelected = value;
            MemorySelectCircle.select(selectCircle, value);
        }
    }

    bool _isMemorySelected;

    static double defaultLeading => Units.s(16);

    /// <summary>
    /// The offset is the circle's 16 inset, plus its 24 width, plus a 12 gap, so content starts
    /// after the select circle.
    /// </summary>
    static double selectionLeading => Units.s(16) + Units.s(24) + Units.s(12);

    public KnowledgeSourceCell() : base()
    {
        iconView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
        titleLabel = new Label();
        subtitleLabel = new Label() { numberOfLines = 2 };
        memoryImageView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFill };
        videoPlayOverlay = new ImageView(ImageDaltalia.daltalia("play.circle.fill")) { contentMode = ImageView.ContentMode.center };
        audioPlayerView = new CompactAudioPlayerView();
        fallbackLabel = new Label() { numberOfLines = 0 };
        selectCircle = MemorySelectCircle.make();
        imageHeight = Units.s(120);
        addSubview(selectCircle);
        iconView.tintColor = ColorMitra.mitraAccentText;
        addSubview(iconView);
        addSubview(titleLabel);
        addSubview(subtitleLabel);
        memoryImageView.isHidden = true;
        addSubview(memoryImageView);
        videoPlayOverlay.tintColor = ColorAcheron.white.alpha(0.9);
        videoPlayOverlay.isHidden = true;
        addSubview(videoPlayOverlay);
        fallbackLabel.isHidden = true;
        addSubview(fallbackLabel);
        audioPlayerView.isHidden = true;
        addSubview(audioPlayerView);
    }

    /// <summary>
    /// Audio without a URL shows as text. An image or video becomes fallback when its URL is null,
    /// is not an absolute URI, or already failed to load in this run. A file is always media, even
    /// with a null URL. Every other type is text.
    /// </summary>
    static Kind kind(KnowledgeSource source)
    {
        if (source.type == "audio")
        {
            return source.url == null ? Kind.text : Kind.audio;
        }

        if (source.type is "image" or "video")
        {
            string urlString = source.url;
            return urlString == null || failedImages.Contains(urlString) || !Uri.TryCreate(urlString, UriKind.Absolute, out _) ? Kind.fallback : Kind.media;
        }

        if (source.type == "file")
        {
            return Kind.media;
        }

        return Kind.text;
    }

    /// <summary>
    /// The cached height is keyed by URL. Without an entry, files start at 140 and everything else
    /// at 120 (scaled), which matches the placeholder sizes used while loading.
    /// </summary>
    static double mediaHeight(KnowledgeSource source)
    {
        string urlString = source.url;
        return urlString != null && cachedRowHeights.TryGetValue(urlString, out double cached) ? cached : source.type == "file" ? Units.s(140) : Units.s(120);
    }

    static Pen subtitlePen => new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left, null, 0, 1);

    static Pen fallbackPen => new Pen(FontDaltalia.regular(13 * Units.S), Theme.textBold, Alignment.left, null, 0, 1);

    /// <summary>
    /// These sums must match the offsets in layoutSubviews. Media is the image height plus 8 above
    /// and 8 below. Audio is the 64 player plus 6 above and 6 below. Fallback is the measured text
    /// plus 12 above and 12 below. Text is 10 top, 20 title, 2 gap, the subtitle (at most two
    /// lines) and 12 bottom. With unit scale, width 375 and no selection, the subtitle is measured
    /// at 375−16−24−12−16 = 307. With no subtitle the row is 44.
    /// </summary>
    public static double rowHeight(KnowledgeSource source, double width, bool selecting)
    {
        double leading = selecting ? selectionLeading : defaultLeading;
        switch (kind(source))
        {
            case Kind.media:
                return mediaHeight(source) + Units.s(16);
            case Kind.audio:
                return Units.s(64) + Units.s(12);
            case Kind.fallback:
                return Math.Ceiling(fallbackPen.size(source.subtitle, width - leading - Units.s(16), 0).Height) + Units.s(24);
            default:
                string subtitle = subtitleText(source);
                double subtitleHeight = subtitle == null ? 0 : Math.Ceiling(subtitlePen.size(subtitle, width - leading - Units.s(24) - Units.s(12) - Units.s(16), 2).Height);
                return Units.s(10) + Units.s(20) + Units.s(2) + subtitleHeight + Units.s(12);
        }
    }

    /// <summary>
    /// Websites never use their stored subtitle. They show "Updated" plus a relative time parsed
    /// from the ISO lastChecked string, or nothing when it is missing or doesn't parse.
    /// </summary>
    static string subtitleText(KnowledgeSource source)
    {
        if (source.type != "website")
        {
            return source.subtitle;
        }

        if (source.lastChecked is string lastCheckedString && Date.fromISOFormatted(lastCheckedString) is Date lastCheckedDate)
        {
            return StringAcheron.format(StringAcheron.get_localized("Updated %@"), new object[] { DateRelative.relativeFormatted(lastCheckedDate) });
        }

        return null;
    }

    /// <summary>
    /// Pausing first stops a reused cell from playing the previous source's audio. Clearing every
    /// current URL makes late callbacks from earlier loads see a mismatch and drop their results.
    /// </summary>
    public void configure(KnowledgeSource source, string displayTitle = null)
    {
        this.source = source;
        audioPlayerView.pauseIfPlaying();
        currentFaviconURL = currentFileURL = currentAudioURL = currentVideoURL = currentImageURL = null;
        Kind kind = KnowledgeSourceCell.kind(source);
        iconView.isHidden = kind != Kind.text;
        titleLabel.isHidden = kind != Kind.text;
        // A hidden subtitle also tells layoutSubviews to center the icon and title vertically.
        subtitleLabel.isHidden = kind != Kind.text || subtitleText(source) == null;
        memoryImageView.isHidden = kind != Kind.media;
        videoPlayOverlay.isHidden = kind != Kind.media || source.type != "video";
        audioPlayerView.isHidden = kind != Kind.audio;
        fallbackLabel.isHidden = kind != Kind.fallback;
        fallbackLabel.text = kind == Kind.fallback ? source.subtitle : null;
        // The old picture is cleared so it doesn't flash while the new one loads.
        memoryImageView.image = null;
        memoryImageView.backgroundColor = ColorAcheron.clear;
        // Taking the height from the cache makes the first layout match the height that rowHeight
        // returned.
        imageHeight = mediaHeight(source);
        switch (kind)
        {
            case Kind.text:
                configureAsText(source, displayTitle);
                break;
            case Kind.audio:
                configureAsAudio(source.url);
                break;
            case Kind.media:
                if (source.type == "image")
                {
                    configureAsImage(source.url);
                }
                else if (source.type == "video")
                {
                    configureAsVideo(source.url);
                }
                else
                {
                    configureAsFile(source.url);
                }
                break;
        }
        setNeedsLayout();
    }

    void configureAsText(KnowledgeSource source, string displayTitle)
    {
        iconView.image = ImageDaltalia.daltalia(source.iconName);
        subtitleLabel.text = subtitleText(source);
        if (source.type != "website")
        {
            // Without a display title, only the part after the last slash is shown:
            // "notes/work/plan" becomes "plan".
            titleLabel.text = displayTitle ?? source.memoryTitle.Split('/').Last();
            return;
        }
        string hostname = (source.url ?? "Website").Replace("https://www.", "").Replace("http://www.", "").Replace("https://", "").Replace("http://", "");
        if (hostname.EndsWith('/'))
        {
            hostname = hostname[..^1];
        }
        titleLabel.text = hostname;
        if (source.url == null || !Uri.TryCreate(source.url, UriKind.Absolute, out Uri websiteUrl))
        {
            return;
        }
        // The favicon is requested by host at 64 px. Its URL is stored so that loadFavicon can
        // ignore a result that arrives after the cell was reconfigured.
        Uri favicon = new Uri("https://www.google.com/s2/favicons?domain=" + websiteUrl.Host + "&sz=64");
        currentFaviconURL = favicon.AbsoluteUri;
        loadFavicon(favicon);
    }

    /// <summary>
    /// Clearing the tint set in the constructor lets the loaded favicon show in its own colors. A
    /// null result keeps the generic icon.
    /// </summary>
    async void loadFavicon(Uri favicon)
    {
        Image icon = await ImageLoadOperation.load(favicon);
        if (icon == null || currentFaviconURL != favicon.AbsoluteUri)
        {
            return;
        }
        iconView.image = icon;
        iconView.tintColor = null;
    }

    /// <summary>
    /// kind() has already checked that the URL is absolute. File URLs are read from disk and other
    /// URLs go through the shared loader. On failure the URL joins failedImages and the owner is
    /// notified, so the next rowHeight and configure treat this source as fallback.
    /// </summary>
    void configureAsImage(string urlString)
    {
        currentImageURL = urlString;
        Uri url = new Uri(urlString);
        if (url.IsFile)
        {
            loadLocalImage(url, urlString);
            return;
        }
        ImageLoadingManager.shared.loadImage(url, ImageLoadingManager.Priority.normal, false, image =>
        {
            if (currentImageURL != urlString)
            {
                return;
            }
            if (image != null)
            {
                applyLoadedImage(image, urlString);
            }
            else
            {
                failedImages.Add(urlString);
                onImageLoaded?.Invoke();
            }
        });
    }

    /// <summary>
    /// Only an IOException from the read is treated as a failed image. The result is dropped if the
    /// cell was reconfigured in the meantime.
    /// </summary>
    async void loadLocalImage(Uri url, string urlString)
    {
        Image image = null;
        try
        {
            image = await Image.decode(await File.ReadAllBytesAsync(url.LocalPath));
        }
        catch (IOException) { }
        if (currentImageURL != urlString)
        {
            return;
        }
        if (image != null)
        {
            applyLoadedImage(image, urlString);
        }
        else
        {
            failedImages.Add(urlString);
            onImageLoaded?.Invoke();
        }
    }

    /// <summary>
    /// Before the first layout the width is 0, so the screen width stands in. The result equals the
    /// width that layoutSubviews gives memoryImageView.
    /// </summary>
    double availableWidth => (width > 0 ? width : Screen.width) - (isInSelectionMode ? selectionLeading : defaultLeading) - Units.s(16);

    /// <summary>
    /// The height follows the image's aspect ratio at the available width and is capped. With width
    /// 343, a 1000×500 image gives 171.5, and a 500×1000 image gives 686, capped to the maximum. A
    /// height floor of 1 avoids dividing by zero. The method returns true only when the height
    /// moved more than half a point, so callers reload the row only when needed.
    /// </summary>
    bool fit(Image image, string key, double maxHeight)
    {
        Size size = image.size;
        double aspectRatio = size.Width / Math.Max(size.Height, 1);
        double height = Math.Min(availableWidth / aspectRatio, maxHeight);
        setCachedRowHeight(height, key);
        bool changed = Math.Abs(imageHeight - height) > 0.5;
        imageHeight = height;
        setNeedsLayout();
        return changed;
    }

    void applyLoadedImage(Image image, string urlString)
    {
        memoryImageView.image = image;
        if (fit(image, urlString, Units.s(280)))
        {
            onImageLoaded?.Invoke();
        }
    }

    /// <summary>
    /// This is the width requested for thumbnails, never below 120.
    /// </summary>
    double displayWidth => Math.Max((width > 0 ? width : Screen.width) - Units.s(16) - Units.s(16), Units.s(120));

    /// <summary>
    /// The thumbnail side is the display width in pixels, rounded up. The frame height is
    /// side×16/9: a width of 343 at scale 2 gives 686×1220. The side is part of the cache key, so
    /// each width is cached separately. A cache hit is applied at once.
    /// </summary>
    void configureAsVideo(string urlString)
    {
        currentVideoURL = urlString;
        memoryImageView.backgroundColor = ColorAcheron.rgb(0x1F1F1F);
        double side = Math.Ceiling(displayWidth * Screen.rasterScale);
        Size frameSize = new Size(side, Math.Ceiling(side * 16 / 9));
        string cacheKey = urlString + $"_vidthumb@{(int)side}";
        ImageCache.CacheEntry entry = ImageCache.shared.getEntry(cacheKey);
        if (entry != null)
        {
            memoryImageView.image = entry.image;
            fit(entry.image, urlString, 280);
            return;
        }
        Uri url = new Uri(urlString);
        // A "/media/sign" URL with a path query is signed again before loading. A null signed URL
        // leaves only the dark background.
        if (urlString.Contains("/media/sign") && HttpUtility.ParseQueryString(url.Query)["path"] is string path)
        {
            DaltaliaAPI.signMediaURL(path, resolved =>
            {
                if (resolved != null)
                {
                    loadMediaThumbnail(resolved, frameSize, thumbnail => finishVideoThumbnail(thumbnail, urlString, cacheKey));
                }
            });
            return;
        }
        loadMediaThumbnail(url, frameSize, thumbnail => finishVideoThumbnail(thumbnail, urlString, cacheKey));
    }

    /// <summary>
    /// The completion runs on the main queue because it updates views.
    /// </summary>
    void loadMediaThumbnail(Uri url, Size frameSize, Action<Image> completion)
    {
        AttachmentThumbnailLoader.shared.loadThumbnail(url, frameSize, thumbnail =>
        {
            DispatchQueue.main.async(() => completion(thumbnail));
        });
    }

    /// <summary>
    /// Without a thumbnail the row settles at a fixed 180, and that height is cached under the URL
    /// so later rowHeight calls predict it.
    /// </summary>
    void finishVideoThumbnail(Image thumbnail, string urlString, string cacheKey)
    {
        if (currentVideoURL != urlString)
        {
            return;
        }

        bool reflow;
        if (thumbnail != null)
        {
            ImageCache.shared.setImage(thumbnail, thumbnail.size, cacheKey);
            memoryImageView.image = thumbnail;
            reflow = fit(thumbnail, urlString, 280);
        }
        else
        {
            reflow = Math.Abs(imageHeight - 180) > 0.5;
            imageHeight = 180;
            setCachedRowHeight(180, urlString);
            setNeedsLayout();
        }

        if (reflow)
        {
            onImageLoaded?.Invoke();
        }
    }

    /// <summary>
    /// The player is primed with the clip identity right away. The playable URL, signed again for
    /// "/media/sign" links, is applied later. A URL that is not absolute leaves the player only
    /// primed.
    /// </summary>
    void configureAsAudio(string urlString)
    {
        currentAudioURL = urlString;
        audioPlayerView.prime(Attachment.clipIdentity(urlString));
        if (urlString.Contains("/media/sign") && Uri.TryCreate(urlString, UriKind.Absolute, out Uri sourceUrl) && HttpUtility.ParseQueryString(sourceUrl.Query)["path"] is string path)
        {
            DaltaliaAPI.signMediaURL(path, signed =>
            {
                if (signed != null)
                {
                    resolveAndApplyAudio(signed, urlString);
                }
            });
            return;
        }

        if (Uri.TryCreate(urlString, UriKind.Absolute, out Uri url))
        {
            resolveAndApplyAudio(url, urlString);
        }
    }

    /// <summary>
    /// The main-queue hop and the URL check keep a late result from configuring a cell that now
    /// shows another source.
    /// </summary>
    void resolveAndApplyAudio(Uri resolved, string urlString)
    {
        DispatchQueue.main.async(() =>
        {
            if (currentAudioURL != urlString)
            {
                return;
            }
            audioPlayerView.configure(resolved);
        });
    }

    /// <summary>
    /// An extension-based placeholder at the default 140 height shows first. When the URL is null
    /// or invalid, the placeholder stays, and currentFileURL stays null. The thumbnail is requested
    /// at 1.5× the width in height, and a null thumbnail keeps the placeholder.
    /// </summary>
    void configureAsFile(string urlString)
    {
        string extension = urlString == null ? "" : AttachmentKindMitra.extractExtension(urlString);
        memoryImageView.image = AttachmentPlaceholder.image(extension, new Size(displayWidth, Units.s(140)));
        if (urlString == null || !Uri.TryCreate(urlString, UriKind.Absolute, out Uri url))
        {
            return;
        }
        currentFileURL = urlString;
        AttachmentThumbnailLoader.shared.loadThumbnail(url, new Size(displayWidth, displayWidth * 1.5), thumb =>
        {
            DispatchQueue.main.async(() =>
            {
                if (currentFileURL != urlString || thumb == null)
                {
                    return;
                }
                memoryImageView.image = thumb;
                if (fit(thumb, urlString, 280))
                {
                    onImageLoaded?.Invoke();
                }
            });
        });
    }

    /// <summary>
    /// This set is shared by all cells and lives only in memory, so a failed URL gets another try
    /// after a relaunch.
    /// </summary>
    static readonly HashSet<string> failedImages = new HashSet<string>();

    /// <summary>
    /// Every view is placed whether it is visible or not. The fallback label fills the row minus 12
    /// above and below, the inverse of rowHeight's fallback sum. When the subtitle is hidden, the
    /// icon and title are centered in the row; otherwise they sit at 14 and 10. The subtitle takes
    /// the height left below the title.
    /// </summary>
    public override void layoutSubviews()
    {
        base.layoutSubviews();
        double leading = isInSelectionMode ? selectionLeading : defaultLeading;
        selectCircle.left(Units.s(16), 0, Units.s(24), Units.s(24));
        memoryImageView.topLeft(leading, Units.s(8), width - leading - Units.s(16), imageHeight);
        memoryImageView.cornerRadius = Units.s(12);
        videoPlayOverlay.center(0, 0, Units.s(48), Units.s(48));
        audioPlayerView.topLeft(leading, Units.s(6), width - leading - Units.s(16), Units.s(64));
        audioPlayerView.cornerRadius = Units.s(12);
        fallbackLabel.pen = fallbackPen;
        fallbackLabel.topLeft(leading, Units.s(12), width - leading - Units.s(16), height - Units.s(24));
        titleLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, Alignment.left, null, 0, 1);
        subtitleLabel.pen = subtitlePen;
        iconView.cornerRadius = Units.s(4);
        double textLeading = leading + Units.s(24) + Units.s(12);
        double textWidth = width - textLeading - Units.s(16);
        iconView.topLeft(leading, subtitleLabel.isHidden ? (height - Units.s(24)) / 2 : Units.s(14), Units.s(24), Units.s(24));
        titleLabel.topLeft(textLeading, subtitleLabel.isHidden ? (height - Units.s(20)) / 2 : Units.s(10), textWidth, Units.s(20));
        subtitleLabel.topLeft(textLeading, titleLabel.bottomEdge + Units.s(2), textWidth, height - titleLabel.bottomEdge - Units.s(12));
    }
}

/// <summary>
/// The height is fixed: the name sits at 6 with height 20, and the count sits at 28 with height 18.
/// Both stop 42 before the trailing edge to leave room for the chevron.
/// </summary>
public class FolderCell : DMTableViewCell
{
    public static double rowHeight => Units.s(54);
    public readonly Label nameLabel = new Label();
    public readonly Label countLabel = new Label();
    public readonly ImageView chevron = new ImageView(Image.named("sChevron")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };

    public FolderCell() : base()
    {
        addSubview(nameLabel);
        addSubview(countLabel);
        chevron.tintColor = Theme.textBold;
        // In right-to-left layouts the chevron is flipped horizontally around its center so that
        // it points the other way.
        if (Screen.layoutIsRTL)
        {
            chevron.RenderTransformOrigin = new Windows.Foundation.Point(0.5, 0.5);
            chevron.RenderTransform = new Microsoft.UI.Xaml.Media.ScaleTransform() { ScaleX = -1 };
        }
        addSubview(chevron);
    }

    public void configure(FolderItem item)
    {
        nameLabel.text = item.name;
        // The count line reads "N memories", followed by a relative update time when the folder
        // has one.
        string memoryString = Acheron.StringAcheron.format(Acheron.StringAcheron.get_localized("%lld memories"), new object[] { item.memoryCount });
        countLabel.text = item.updatedDate is Date updated
            ? Acheron.StringAcheron.format(Acheron.StringAcheron.get_localized("%@ · Updated %@"), new object[] { memoryString, Acheron.DateRelative.relativeFormatted(updated) })
            : memoryString;
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        nameLabel.pen = new Pen(FontSettings.rowTitle, Theme.textBold, Alignment.left, null, 0, 1);
        countLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textSubtle, Alignment.left, null, 0, 1);
        nameLabel.topLeft(ScreenSettings.rowInset, Units.s(6), width - ScreenSettings.rowInset - Units.s(42), Units.s(20));
        countLabel.topLeft(ScreenSettings.rowInset, Units.s(28), width - ScreenSettings.rowInset - Units.s(42), Units.s(18));
        chevron.right(-ScreenSettings.rowInset, 0, Units.s(16), Units.s(16));
    }
}

/*
 * Shows one attachment URL as a page. A recognised image extension gets a zoomable image with a
 * spinner; anything else gets a card with a file icon, a name and an Open button. The constructor
 * decides the kind once, from the URL path's extension, falling back to the path query parameter
 * of a /media/sign URL. That choice determines which subviews are added and which loader runs.
 * layoutSubviews positions both sets of views, but only the chosen set is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI;
using Microsoft.UI.Input;
using Windows.Foundation;
using Windows.System;
using Microsoft.UI.Xaml.Input;

using Acheron;
using static Acheron.ViewAcheron;
using static Acheron.GeometryAcheron;
using Image = Acheron.Image;

namespace IxvoTia;

public sealed class ImagePageView : AEView {
	private readonly Uri url;
	public readonly bool isFileAttachment;

	/// <summary>
	/// The set is case-insensitive and holds extensions without their leading dot.
	/// </summary>
	private static readonly HashSet<string> imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
		"jpg", "jpeg", "png", "gif", "heic", "heif", "webp", "bmp", "tiff"
	};

	private readonly ScrollViewer scrollView;
	private readonly ImageView imageView;
	private readonly SpinnerView activityIndicator;

	/// <summary>
	/// Returns null for file attachments, whose imageView is never loaded.
	/// </summary>
	public Image? image => isFileAttachment ? null : imageView.image;

	// File container views
	private readonly AEView fileContainerView;
	private readonly ImageView fileIconView;
	private readonly Label fileNameLabel;
	private readonly AEButton openButton;

	public ImagePageView(Uri url) {
		this.url = url;
		Background = null;

		scrollView = new ScrollViewer {
			ZoomMode = ZoomMode.Enabled,
			MinZoomFactor = 1.0f,
			MaxZoomFactor = 3.0f,
			HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
			VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
			HorizontalScrollMode = ScrollMode.Auto,
			VerticalScrollMode = ScrollMode.Auto
		};

		imageView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		activityIndicator = new SpinnerView(SpinnerView.Size.large);
		fileContainerView = new AEView();
		fileIconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		fileNameLabel = new Label(null, null) { numberOfLines = 2 };
		openButton = AEButtonMitra.mitraSystem();

		string ext = Path.GetExtension(url.IsAbsoluteUri ? url.AbsolutePath : url.OriginalString)
						 .TrimStart('.')
						 .ToLowerInvariant();

		// This fallback runs both when there is no extension and when the extension is
		// unrecognised. For example, ".../media/sign?path=docs/report.pdf" yields "pdf", which
		// then marks the URL as an attachment.
		if (ext.Length == 0 || !imageExtensions.Contains(ext)) {
			if (url.IsAbsoluteUri && url.AbsolutePath.EndsWith("/media/sign", StringComparison.Ordinal)) {
				string? filePath = HttpUtility.ParseQueryString(url.Query)["path"];
				if (filePath is not null) ext = Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant();
			}
		}
		// An empty extension is not in the set, so a URL with no recognisable extension is treated
		// as a file attachment.
		isFileAttachment = !imageExtensions.Contains(ext);

		if (isFileAttachment) {
			addSubview(fileContainerView);
			fileContainerView.addSubview(fileIconView);
			fileContainerView.addSubview(fileNameLabel);
			
			openButton.title = "Open".localized;
			openButton.fillColor = ColorMitra.mitraAccent;
			openButton.addAction(() => {
				ApplicationDaltalia.openDaltalia(url, this);
			});
			fileContainerView.addSubview(openButton);

			loadFileDetails();
		} else {
			scrollView.Content = imageView;
			// The double-tap position is taken relative to imageView, which is the coordinate
			// space toggleZoom scales.
			scrollView.DoubleTapped += (_, e) => toggleZoom(e.GetPosition(imageView));
			addSubview(scrollView);
			addSubview(activityIndicator);
			activityIndicator.startAnimating();
			loadImage();
		}

		colorSubviews();
	}

	/// <summary>
	/// Reads Theme each time it runs, so calling it again recolours both the image views and the
	/// file card views.
	/// </summary>
	public void colorSubviews() {
		var iconColor = Theme.isDark ? ColorAcheron.rgb(0xD3D3D3) : ColorAcheron.rgb(0x555555);
		activityIndicator.color = Theme.isDark ? ColorAcheron.white : ColorAcheron.rgb(0x555555);
		imageView.tintColor = Theme.isDark ? ColorAcheron.white : ColorAcheron.rgb(0x555555);
		fileContainerView.backgroundColor = Theme.backControl;
		fileIconView.tintColor = iconColor;
		fileNameLabel.pen = new Pen(FontDaltalia.regular(16d * Units.S), iconColor, Alignment.center);
		openButton.pen = new Pen(FontDaltalia.medium(16d * Units.S), ColorAcheron.white, Alignment.center);
	}

	private void loadFileDetails() {
		// Applies the same signed-URL rule as the constructor. The name comes from the query's
		// path value when present; otherwise it is the URL's last segment with escapes removed.
		string? signedPath = url.IsAbsoluteUri && url.AbsolutePath.EndsWith("/media/sign", StringComparison.Ordinal)
			? HttpUtility.ParseQueryString(url.Query)["path"]
			: null;
		string decoded = signedPath is not null
			? Path.GetFileName(signedPath)
			: Uri.UnescapeDataString(Path.GetFileName(url.IsAbsoluteUri ? url.AbsolutePath : url.OriginalString));
		// Shows only the text after the first "-DALTALIA-" marker, so "abc-DALTALIA-report.pdf"
		// appears as "report.pdf".
		int prefixIndex = decoded.IndexOf("-DALTALIA-", StringComparison.Ordinal);
		fileNameLabel.text = prefixIndex >= 0 ? decoded.Substring(prefixIndex + "-DALTALIA-".Length) : decoded;

		string ext = Path.GetExtension(decoded).TrimStart('.').ToLowerInvariant();
		// Any extension not listed here falls back to the generic document icon.
		string iconName = ext switch {
			"pdf" => "doc.text.fill",
			"xls" or "xlsx" => "tablecells.fill",
			"ppt" or "pptx" => "chart.bar.doc.horizontal.fill",
			"txt" => "doc.plaintext.fill",
			"zip" or "rar" or "7z" => "archivebox.fill",
			_ => "doc.fill"
		};
		fileIconView.image = ImageDaltalia.daltalia(iconName);
	}

	/// <summary>
	/// Tries the memory cache first, then the disk cache, and only then asks the loader at high
	/// priority. A null result from the loader shows a warning icon instead of an image.
	/// </summary>
	private async void loadImage() {
		var image = ImageCache.shared.getEntry(url.OriginalString)?.image
			?? (await ImageCache.shared.loadFromDisk(url.OriginalString))?.image;
		if (image is not null) {
			activityIndicator.stopAnimating();
			imageView.image = image;
			return;
		}

		ImageLoadingManager.shared.loadImage(url, ImageLoadingManager.Priority.high, false, (loaded) => {
			activityIndicator.stopAnimating();
			imageView.image = loaded ?? ImageDaltalia.daltalia("exclamationmark.triangle");
		});
	}

	/// <summary>
	/// If the view is zoomed in, a tap resets to 1x at the origin. Otherwise it zooms to 2.5x so
	/// the tapped point lands in the centre of the viewport. For example, a tap at (100, 200) in a
	/// 400×800 viewport scrolls to (250 − 200, 500 − 400), which is (50, 100).
	/// </summary>
	private void toggleZoom(Point? point) {
		if (scrollView.ZoomFactor > 1.0f) {
			scrollView.ChangeView(0, 0, 1.0f);
		} else if (point is { } p) {
			float targetZoom = 2.5f;
			scrollView.ChangeView(
				p.X * targetZoom - scrollView.ViewportWidth / 2,
				p.Y * targetZoom - scrollView.ViewportHeight / 2,
				targetZoom
			);
		}
	}

	public override void layoutSubviews() {
		scrollView.topLeft(0, 0, width, height);
		// Sizing imageView to the page makes the aspect-fit image fill the viewport at 1x zoom.
		imageView.Width = width;
		imageView.Height = height;

		activityIndicator.center(0, 0, Units.s(40d), Units.s(40d));
		
		// The 280-unit card stacks its contents vertically: the icon from 50 to 130, the name from
		// 150 to 194, and the button from 206 to 250.
		fileContainerView.center(0, 0, Units.s(280d), Units.s(280d));
		fileContainerView.cornerRadius = Units.s(16d);
		fileIconView.top(0, Units.s(50d), Units.s(80d), Units.s(80d));
		fileNameLabel.top(0, Units.s(150d), Units.s(240d), Units.s(44d));
		openButton.top(0, Units.s(206d), Units.s(120d), Units.s(44d));
		openButton.radius = Units.s(12d);
	}
}

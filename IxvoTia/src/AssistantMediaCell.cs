/*
 * A tile that shows a photo or video thumbnail, with a play badge for videos and a spinner while
 * loading. load builds a cache key from the URL, kind, requested size and screen scale, and
 * returns early when that key is already shown. Otherwise it cancels the previous request, tries
 * the cached thumbnail, then the cached source image, and finally falls back to a placeholder with
 * the spinner. It then starts a load whose callback is ignored once the key has changed. Pointer
 * handlers dim the tile while it is pressed.
 */
using System;
using Acheron;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;

namespace IxvoTia;

internal sealed class AssistantMediaCell : AEView
{
	public Action onSelect;
	private readonly ImageView imageView;
	private readonly ImageView playView;
	private readonly SpinnerView spinner;
	/// <summary>
	/// In-flight request; it is cancelled when load switches to a different key.
	/// </summary>
	private AssistantMediaThumbnailLoader.Request thumbnailRequest;
	/// <summary>
	/// Key of the image shown or being loaded. It is reset to null on failure so that the next load
	/// retries.
	/// </summary>
	private string representedThumbnailKey;

	public UIElement previewView => imageView;

	public AssistantMediaCell()
	{
		imageView = new ImageView(null)
		{
			contentMode = ImageView.ContentMode.scaleAspectFill
		};
		playView = new ImageView(ImageDaltalia.daltalia("play.circle.fill"))
		{
			contentMode = ImageView.ContentMode.scaleAspectFit,
			tintColor = ColorAcheron.white
		};
		spinner = new SpinnerView(SpinnerView.Size.small)
		{
			hidesWhenStopped = true
		};
		ViewAcheron.addSubview(this, imageView);
		playView.isHidden = true;
		ViewAcheron.addSubview(this, playView);
		// The spinner ignores hit testing, so taps on it still reach the tile's action.
		spinner.IsHitTestVisible = false;
		ViewAcheron.addSubview(this, spinner);
		ViewAcheron.addAction(this, () =>
		{
			onSelect?.Invoke();
		});
		base.PointerPressed += Pressed;
		base.PointerReleased += Released;
		base.PointerExited += CancelPressed;
	}

	public void load(AssistantSharedItem item, double side)
	{
		AutomationProperties.SetName(this, item.title);
		// Every kind other than video is treated as a photo.
		AssistantMediaThumbnailLoader.Kind kind = ((item.kind != AssistantSharedItem.Kind.video) ? AssistantMediaThumbnailLoader.Kind.photo : AssistantMediaThumbnailLoader.Kind.video);
		// The requested side is at least s(128), so small tiles share one thumbnail size. For
		// example, a side of 90 is requested at s(128) whenever that is larger.
		double num = Math.Max(side, Units.s(128.0));
		Windows.Foundation.Size size = new Windows.Foundation.Size(num, num);
		string key = AssistantMediaThumbnailLoader.shared.cacheKey(item.url, kind, size, Screen.scale);
		// An equal key means this image is already shown or loading, so restarting would only
		// flicker.
		if (representedThumbnailKey == key)
		{
			return;
		}
		thumbnailRequest?.cancel();
		thumbnailRequest = null;
		representedThumbnailKey = key;
		Image image = AssistantMediaThumbnailLoader.shared.cachedImage(item.url, kind, size, Screen.scale);
		if (image != null)
		{
			spinner.stopAnimating();
			show(image, kind);
			return;
		}
		// A cached source image is shown as an interim, but the sized thumbnail is still requested
		// below.
		Image sourceImage = AssistantMediaThumbnailLoader.shared.cachedSourceImage(item.url);
		if (sourceImage != null)
		{
			show(sourceImage, kind);
			spinner.stopAnimating();
		}
		else
		{
			showPlaceholder(kind);
			spinner.startAnimating();
		}
		thumbnailRequest = AssistantMediaThumbnailLoader.shared.load(item.url, kind, size, Screen.scale, delegate(string loadedKey, Image loadedImage)
		{
			// Results for a key the cell no longer represents are ignored.
			if (!(representedThumbnailKey != loadedKey))
			{
				thumbnailRequest = null;
				spinner.stopAnimating();
				if (loadedImage == null)
				{
					// On failure with nothing shown but the placeholder, the key is cleared so the
					// same item is fetched again on the next load. If a source image is showing,
					// the key is kept and that image stays.
					if (sourceImage == null)
					{
						representedThumbnailKey = null;
					}
				}
				else
				{
					show(loadedImage, kind);
				}
			}
		});
	}

	private void show(Image image, AssistantMediaThumbnailLoader.Kind kind)
	{
		imageView.image = image;
		imageView.contentMode = ImageView.ContentMode.scaleAspectFill;
		imageView.tintColor = null;
		imageView.backgroundColor = ColorAcheron.clear;
		playView.isHidden = kind != AssistantMediaThumbnailLoader.Kind.video;
	}

	private void showPlaceholder(AssistantMediaThumbnailLoader.Kind kind)
	{
		// The placeholder is a symbol fitted and tinted over a control background; show resets
		// these to fill, no tint and a clear background.
		imageView.image = ImageDaltalia.daltalia((kind == AssistantMediaThumbnailLoader.Kind.photo) ? "photo" : "video");
		imageView.contentMode = ImageView.ContentMode.scaleAspectFit;
		imageView.tintColor = Theme.textSubtle;
		imageView.backgroundColor = Theme.backControl;
		playView.isHidden = kind != AssistantMediaThumbnailLoader.Kind.video;
	}

	public override void layoutSubviews()
	{
		this.backgroundColor = Theme.backControl;
		this.cornerRadius = Units.s(8.0);
		ViewAcheron.topLeft(imageView, 0.0, 0.0, this.width, this.height);
		ViewAcheron.center(playView, 0.0, 0.0, Units.s(40.0), Units.s(40.0));
		ViewAcheron.center(spinner, 0.0, 0.0, Units.s(20.0), Units.s(20.0));
	}

	private void Pressed(object sender, PointerRoutedEventArgs e)
	{
		// The tile is dimmed while pressed; release or pointer exit restores full opacity.
		this.alpha = 0.55;
	}

	private void Released(object sender, PointerRoutedEventArgs e)
	{
		this.alpha = 1.0;
	}

	private void CancelPressed(object sender, PointerRoutedEventArgs e)
	{
		this.alpha = 1.0;
	}
}

/*
 * Presents a fullscreen pager of images over a theme-coloured background, with a close button and
 * page indicator, and flies a temporary image between the source view and full screen on entry and
 * exit. setupSubviews builds one ImagePageView per URL and has to run before setupEntryAnimation
 * or a close, because both index into pages. Entry tweens a flyer from sourceFrame to the full
 * view while the pager and source view are hidden. Closing reverses the flight toward the source
 * view's bounds in the window, then fades the flyer out. The final page is both posted and stored
 * under a key hashed from the URL list. The flight is skipped when no image is available or the
 * page is a file attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace IxvoTia
{
	/// <summary>
	/// Fullscreen swipeable gallery. On show, the tapped image flies out of its source frame, losing its
	/// rotation and rounding. On dismissal, the current image flies back into the place of the source view.
	/// </summary>
	public class ImageViewerViewController : DMViewController
	{
		private readonly List<Uri> imageURLs;
		private readonly int initialIndex;
		private readonly Rect sourceFrame;
		private readonly double sourceRotation;
		private UIElement sourceView;
		private readonly List<ImagePageView> pages;
		private readonly FlipView pager;
		private readonly ColorView backgroundView;
		private readonly AEButton closeButton;
		private readonly PageControl pageControl;
		/// <summary>
		/// Key built from the URL list, used both in the posted notification and in
		/// AttachmentDeckCell.cardStates.
		/// </summary>
		private readonly string uniqueId;
		/// <summary>
		/// Set on the first close so further taps during the exit animation are ignored.
		/// </summary>
		private bool isDismissing;

		public ImageViewerViewController(
			List<Uri> imageURLs, int initialIndex, Rect sourceFrame, UIElement sourceView, double sourceRotation = 0
		)
		{
			pages = new List<ImagePageView>();
			pager = new FlipView { Background = null };
			backgroundView = new ColorView(ColorAcheron.white);
			closeButton = AEButtonMitra.mitraSystem();
			pageControl = new PageControl();
			this.imageURLs = imageURLs;
			this.initialIndex = initialIndex;
			this.sourceFrame = sourceFrame;
			this.sourceView = sourceView;
			this.sourceRotation = sourceRotation;
			// Joining the OriginalString values means the same URLs in the same order produce the
			// same key.
			uniqueId = StringComparer.Ordinal.GetHashCode(string.Concat(imageURLs.Select(url => url.OriginalString))).ToString();
			modalPresentationStyle = ModalPresentationStyle.overFullScreen;
		}

		/// <summary>
		/// Falls back to initialIndex while the pager has no selection, which is when SelectedIndex
		/// is -1.
		/// </summary>
		private int currentPage { get { return pager.SelectedIndex >= 0 ? pager.SelectedIndex : initialIndex; } }

		/// <summary>Hides the close button and the page indicator.</summary>
		public void hideUIElements()
		{
			closeButton.alpha = 0;
			pageControl.alpha = 0;
		}

		public override void setupSubviews()
		{
			base.setupSubviews();
			view.backgroundColor = ColorAcheron.clear;
			// The view starts invisible; setupEntryAnimation is what makes it visible.
			view.alpha = 0;
			backgroundView.alpha = 0;
			view.addSubview(backgroundView);
			for(var i = 0; i < imageURLs.Count; i++) {
				pages.Add(new ImagePageView(imageURLs[i]));
			}
			foreach(var page in pages) {
				pager.Items.Add(page);
			}
			// Keeps the selection in range: an initialIndex of 5 with 3 pages selects 2, and an
			// empty list selects 0.
			pager.SelectedIndex = Math.Clamp(initialIndex, 0, Math.Max(0, pages.Count - 1));
			// Keeps the indicator in step with swipes.
			pager.SelectionChanged += (_, _) => { pageControl.currentPage = currentPage; };
			view.addSubview(pager);
			closeButton.image = ImageDaltalia.daltalia("xmark");
			AutomationProperties.SetName(closeButton, "Close".localized);
			closeButton.addAction(closeButtonTapped);
			// The chrome stays hidden until showChrome runs after the entry animation.
			closeButton.alpha = 0;
			view.addSubview(closeButton);
			pageControl.numberOfPages = pages.Count;
			pageControl.currentPage = initialIndex;
			// The indicator ignores hit testing, so touches on it reach the pager.
			pageControl.IsHitTestVisible = false;
			pageControl.alpha = 0;
			view.addSubview(pageControl);
		}
		
		public override void colorSubviews()
		{
			// Surface and ink swap between black and white with the theme, so the button fill
			// matches the background.
			var surface = Theme.isDark ? ColorAcheron.black : ColorAcheron.white;
			var ink = Theme.isDark ? ColorAcheron.white : ColorAcheron.black;
			backgroundView.backgroundColor = surface;
			closeButton.fillColor = surface;
			closeButton.tintColor = ink;
			pageControl.currentPageIndicatorTintColor = ink;
			pageControl.pageIndicatorTintColor = ink.alpha(0.3);
			foreach(var page in pages) {
				page.colorSubviews();
			}
		}

		public override void layoutSubviews()
		{
			backgroundView.topLeft(0, 0, view.width, view.height);
			pager.topLeft(0, 0, view.width, view.height);
			foreach(var page in pages) {
				page.Width = view.width;
				page.Height = view.height;
			}
			closeButton.topLeft(Units.s(16), safeAreaInsets.top + Units.s(16), Units.s(30), Units.s(30));
			// Half of the 30-unit side, which makes the button a circle.
			closeButton.radius = Units.s(15);
			closeButton.imageSize = Units.s(14);
			// Sits 16 units above the bottom safe-area inset, spanning the full width.
			pageControl.bottom(0, -safeAreaInsets.bottom - Units.s(16), view.width, Units.s(20));
		}

		/// <summary>Flies the initial image from its source frame to full screen while the source view is hidden.</summary>
		public void setupEntryAnimation()
		{
			// An out-of-range initialIndex returns here without running any animation.
			if(initialIndex < 0 || initialIndex >= pages.Count) { return; }
			// Prefers the page's own loaded image and falls back to the image of the source view
			// when it is an ImageView.
			var sourceImage = pages[initialIndex].image ?? (sourceView as ImageView)?.image;
			// Without an image, or for a file attachment, there is nothing to fly, so the view
			// simply appears and the chrome fades in.
			if(sourceImage == null || pages[initialIndex].isFileAttachment) {
				view.alpha = 1;
				backgroundView.alpha = 1;
				ViewAnimation.animate(0.2, showChrome);
				return;
			}
			var flyer = new ImageView(sourceImage) { contentMode = ImageView.ContentMode.scaleAspectFit };
			view.addSubview(flyer);
			view.alpha = 1;
			// The pager and source view are hidden so that only the flyer is seen moving.
			pager.Opacity = 0;
			if(sourceView != null) { sourceView.alpha = 0; }
			Tween.run(0.35, t => {
				backgroundView.alpha = t;
				// At t=0 the flyer covers sourceFrame with the full source rotation and 16-unit
				// corners. At t=1 it fills the view with no rotation or rounding. At t=0.5 it is
				// halfway on all three.
				place(flyer, lerp(sourceFrame, new Rect(0, 0, view.width, view.height), t), sourceRotation * (1 - t), Units.s(16) * (1 - t));
			}, _ => {
				flyer.removeFromSuperview();
				pager.Opacity = 1;
				if(sourceView != null) { sourceView.alpha = 1; }
				ViewAnimation.animate(0.2, showChrome);
			}, Tween.spring(0.9));
		}

		private void showChrome()
		{
			closeButton.alpha = 1;
			pageControl.alpha = 1;
		}

		private void closeButtonTapped()
		{
			if(isDismissing) { return; }
			isDismissing = true;
			// The chrome is removed rather than faded, so it never shows over the returning image.
			closeButton.removeFromSuperview();
			pageControl.removeFromSuperview();
			NotificationCenter.post("UpdateCardStackOrder", new Dictionary<string, object> {
				["uniqueId"] = uniqueId,
				["finalIndex"] = currentPage,
				["totalImages"] = imageURLs.Count
			});
			var page = pages[currentPage];
			var sourceImage = page.image;
			// A flight back is only possible when there is an image, the page is not an
			// attachment, and the source view is still in a visual tree. Otherwise the window
			// stays null and the controller dismisses at once.
			var window = sourceImage != null && !page.isFileAttachment && sourceView?.XamlRoot != null ? AEWindow.current : null;
			if(window == null) {
				finishDismissal();
				return;
			}
			// The source view's bounds are mapped into window coordinates so the flyer lands where
			// the source currently sits.
			var target = sourceView.TransformToVisual(window).TransformBounds(new Rect(0, 0, sourceView.width, sourceView.height));
			var flyer = new ImageView(sourceImage) { contentMode = ImageView.ContentMode.scaleAspectFit };
			var start = new Rect(0, 0, view.width, view.height);
			view.addSubview(flyer);
			pager.Opacity = 0;
			sourceView.alpha = 0;
			Tween.run(0.3, t => {
				backgroundView.alpha = 1 - t;
				// This mirrors the entry: the rotation and corner radius grow back toward the
				// source's values as t goes to 1.
				place(flyer, lerp(start, target, t), sourceRotation * t, Units.s(16) * t);
			}, _ => {
				if(sourceView != null) { sourceView.alpha = 1; }
				// The source is shown again under the flyer, which then fades over 0.1 seconds
				// before the dismiss.
				Tween.run(0.1, t => { flyer.alpha = 1 - t; }, _ => finishDismissal(), Tween.linear);
			}, Tween.easeOut);
		}

		private void finishDismissal()
		{
			// Remembers the page that was showing, under the same key that was posted.
			AttachmentDeckCell.cardStates[uniqueId] = currentPage;
			dismiss(false, null);
		}
		
		/// <summary>
		/// Interpolates each component linearly: an X of 10 toward 110 at t=0.25 gives 35.
		/// </summary>
		private static Rect lerp(Rect a, Rect b, double t) {
			return GeometryAcheron.of(
				a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t,
				a.Width + (b.Width - a.Width) * t, a.Height + (b.Height - a.Height) * t
			);
		}
		
		private static void place(ImageView flyer, Rect frame, double rotation, double radius) {
			// Resets the frame, rotation and corner radius together on every tween step.
			flyer.topLeft(frame.X, frame.Y, frame.Width, frame.Height, true);
			flyer.transform = new ViewTransform(0, 0, rotation, 1, 1);
			flyer.cornerRadius = radius;
		}
	}
}

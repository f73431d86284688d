/*
 * Shows a preview of a clip and lets the user play it, trim it, export it and share it. The view
 * controller builds, colors and lays out the views, while a ShareController made in the
 * constructor holds the work and gets a reference back to this controller. The controller is
 * started only at the end of setupSubviews, after every view exists and the trimmer delegate is
 * set. Public methods such as showReady, showExporting, updateProgress and showError switch what
 * is visible. Trimmer callbacks write straight into the controller's trimRange or pass seeks
 * through to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Acheron;

using Microsoft.UI.Xaml.Controls;


using Color = Windows.UI.Color;

namespace IxvoTia;

public class ShareViewController: DMViewController, VideoTrimmerViewDelegate
{
	public readonly ShareController controller;

	public System.Action onReeditRedactions;

	public Windows.Media.Playback.MediaPlayer player
	{
		get;
		// Each assignment also attaches the new player to playerView, so setting the property is
		// enough to show it.
		set
		{
			field = value;
			MediaPlayerElementAcheron.attach(playerView, value);
		}
	}

	public readonly AEButton cancelButton = AEButtonMitra.mitraSystem();
	public readonly Label titleLabel = new(null, null){ numberOfLines = 2 };
	public readonly MediaPlayerElement playerView = new(){ AreTransportControlsEnabled = true, Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
	public readonly ShareProgressView progressView = new();
	public readonly AEButton playButton = AEButtonMitra.mitraCustom();
	public readonly VideoTrimmerView trimmerView = new();
	public readonly AEButton shareButton = AEButtonMitra.mitraSystem();
	public readonly Label errorLabel = new(null, null){ numberOfLines = 0 };
    private readonly AEScrollView errorScrollView = new();
	/// <summary>
	/// This is width divided by height: layout computes playerWidth = playerHeight * ratio, so a
	/// height of 400 gives a width of 225.
	/// </summary>
	private double _videoAspectRatio = 0.5625;

	public ShareViewController(ConversationStruct call, List<Redaction> redactions = null, string titleOverride = null)
	{
		controller = new ShareController(call, redactions, titleOverride);
		// The controller is constructed first and only gets its back-reference afterwards.
		controller.vc = this;
	}

	public double videoAspectRatio
	{
		get => _videoAspectRatio;
		set
		{
			_videoAspectRatio = value;
			// Triggers a new layout because the player frame is derived from this ratio.
			view.setNeedsLayout();
		}
	}

	public void updatePlayButton(bool isPlaying)
	{
		playButton.image = ImageDaltalia.daltalia(isPlaying ? "pause.fill" : "play.fill");
		playButton.tintColor = Theme.textBold;
	}

	/// <summary>
	/// playerView starts hidden, not just transparent, so it must be unhidden as well as faded in.
	/// </summary>
	public void showReady()
	{
		progressView.alpha = 0;
		playerView.alpha = 1;
		playerView.isHidden = false;
		playButton.alpha = 1;
		trimmerView.alpha = 1;
		shareButton.alpha = 1;

		shareButton.title = "Share".localized;
		shareButton.isEnabled = true;
	}

	/// <summary>
	/// The share button is disabled and the progress is reset to 0 so that each export starts from
	/// an empty bar.
	/// </summary>
	public void showExporting()
	{
		progressView.alpha = 1;
		progressView.progress = 0;
		shareButton.title = "Exporting...".localized;
		shareButton.isEnabled = false;
		shareButton.alpha = 1;
	}

	public void updateProgress(double progress)
	{
		progressView.progress = progress;
	}

	public void showError(string error)
	{
		errorLabel.text = error;
		// A new layout is needed because the error height moves the share, play and trimmer
		// controls upward.
		view.setNeedsLayout();
		ViewAnimation.animate(0.2, () =>
		{
			errorLabel.alpha = 1;
		});
	}

	public async void presentShareSheet(Uri url)
	{
		// Without a window there is nowhere to show the sheet, so the call does nothing.
		if (Daltalia.window is null)
			return;

		Windows.Storage.StorageFile file;
		try
		{
			file = await Windows.Storage.StorageFile
				.GetFileFromPathAsync(url.LocalPath);
		}
		catch (Exception ex)
		{
			showError(ex.Message);
			return;
		}

		// If the label text is null, the default title is used instead.
		var title = titleLabel.text ?? "Share Clip".localized;

		ShareSheet.present(request =>
		{
			request.Data.Properties.Title = title;
			request.Data.SetStorageItems(new[] { file });
		});
	}

	public override void setupSubviews()
	{
		base.setupSubviews();

		cancelButton.title = "Cancel".localized;
		cancelButton.addAction(() =>
		{
			controller.cleanup();
			// The callback and the navigation controller are read into locals before popping or
			// dismissing, and the callback runs only after the screen has left.
			var reedit = onReeditRedactions;
			var nav = navigationController;
			// If this screen is on a navigation stack, it is popped. Otherwise it is treated as
			// presented and dismissed, and the callback runs in the completion.
			if (nav is not null && nav.viewControllers.Contains(this))
			{
				nav.popViewController(true);
				reedit?.Invoke();
			}
			else
			{
				dismiss(true, () => reedit?.Invoke());
			}
		});
		view.addSubview(cancelButton);

		titleLabel.text = "Share Clip".localized;
		view.addSubview(titleLabel);

		// Player (initially hidden)
		playerView.isHidden = true;
		playerView.TransportControls.MinWidth = 0;
		view.addSubview(playerView);

		// Progress view (initially hidden)
		progressView.alpha = 0;
		view.addSubview(progressView);

		// Custom play/pause button
		playButton.image = ImageDaltalia.daltalia("play.fill");
		playButton.alpha = 0;
		view.addSubview(playButton);
		playButton.addAction(controller.togglePlayback);

		// Trimmer
		trimmerView.@delegate = this;
		trimmerView.alpha = 0;
		view.addSubview(trimmerView);

		shareButton.title = "Share".localized;
 		shareButton.isEnabled = false;
		shareButton.alpha = 0;
		view.addSubview(shareButton);
		shareButton.addAction(controller.share);

        errorLabel.alpha = 0;
        view.addSubview(errorScrollView);
		errorScrollView.contentView.addSubview(errorLabel);

		// Must stay last so that the controller finds all views already wired.
		controller.start();
	}

	public override void colorSubviews()
	{
		base.colorSubviews();

		view.backgroundColor = Theme.backPopup.blend(Color.white, 0.1);
		playButton.fillColor = Theme.backPopup.blend(Theme.textBold, 0.2);
		playButton.tintColor = Theme.textBold;
		trimmerView.colorSubviews();
		progressView.colorSubviews();
		shareButton.fillColor = Theme.backControl;

		view.setNeedsLayout();
	}

	public override void layoutSubviews()
	{
		base.layoutSubviews();

		cancelButton.pen = new Pen(FontDaltalia.regular(18 * Units.S), Theme.textTitle, Alignment.center);
		titleLabel.pen = new Pen(FontDaltalia.book(20 * Units.S), Theme.textTitle, Alignment.center);
        shareButton.pen = new Pen(FontDaltalia.medium(18 * Units.S), Theme.textTitle, Alignment.center);

		errorLabel.pen = new Pen(FontDaltalia.regular(14 * Units.S), Color.rgb(0xFF3030), Alignment.center);

		var statusBarHeight = safeAreaInsets.top;
		var homeIndicatorHeight = safeAreaInsets.bottom;

		cancelButton.topLeft(Units.s(16), statusBarHeight + Units.s(10), Units.s(104), Units.s(50));
        titleLabel.top(0, statusBarHeight + Units.s(10), view.width - Units.s(80 + 160), Units.s(50));

		var errorWidth = view.width - Units.s(80);
        // The label gets its full text height, but the visible scroll view is capped at
        // Units.s(96). With a text height of 150, the view is 96 high and scrolls across 150 of
        // content.
        var intrinsicErrorHeight = Math.Ceiling(errorLabel.textHeight(errorWidth));
        var errorHeight = Math.Min(intrinsicErrorHeight, Units.s(96));

		errorScrollView.bottom(0, -(homeIndicatorHeight + Units.s(8)), errorWidth, errorHeight);
		errorScrollView.contentHeight = intrinsicErrorHeight;
		errorLabel.top(0, 0, errorWidth, intrinsicErrorHeight);

		// Bottom controls (from edge)
		shareButton.bottom(0, -(homeIndicatorHeight + errorHeight + Units.s(16)), view.width - Units.s(80), Units.s(54));
		playButton.bottomLeft(Units.s(30), -(homeIndicatorHeight + errorHeight + Units.s(90)), Units.s(54), Units.s(54));
		trimmerView.bottomLeft(Units.s(99), -(homeIndicatorHeight + errorHeight + Units.s(90)), view.width - Units.s(129), Units.s(54));

		// Player area
		var playerTop = cancelButton.bottomEdge + Units.s(10);
		var playerBottom = playButton.topEdge - Units.s(15);
		var availableHeight = playerBottom - playerTop;

		var maxPlayerSize = Units.s(520);
		// The height is the smallest of three limits. With a width limit of 320, 320 / 0.5625 ≈
		// 569, the cap is 520 and the free space is 450, so the height is 450 and the width is
		// about 253.
		var playerHeight = new[] { maxPlayerSize, availableHeight, (view.width - Units.s(80)) / videoAspectRatio }.Min();
		var playerWidth = playerHeight * videoAspectRatio;

		playerView.top(0, playerTop, playerWidth, playerHeight);

        // Progress view centered over player
        progressView.top(0, playerView.topEdge + (playerHeight - Units.s(60)) / 2, view.width - Units.s(80), Units.s(60));

        playerView.cornerRadius = Units.s(12);
        playButton.radius = Units.s(12);
        shareButton.radius = Units.s(27);
    }

	public override void viewDidDisappear(bool animated)
	{
		base.viewDidDisappear(animated);
		// Cleanup also runs here, so leaving by Cancel reaches controller.cleanup both in the
		// button action and on disappear.
		controller.cleanup();
	}

	public void trimmerDidChangeStartTime(double time)
	{
		controller.trimRange.start = time;
	}

	public void trimmerDidChangeEndTime(double time)
	{
		controller.trimRange.end = time;
	}

	public void trimmerDidSeekTo(double time)
	{
		controller.seekTo(time);
		// After seeking, the trimmer's playhead is moved to match.
		trimmerView.currentTime = time;
	}
}

/*
 * Shows the app icon inside a circular ring that plays a looping wave video while at least one
 * call is active. The constructor subscribes to the active-calls flow, and refreshDazzle turns
 * each count into a start or stop only when calls begin or all end. Starting fades the ring in and
 * restarts the video; stopping fades it out and pauses it. Both pulse the icon. layoutSubviews
 * scales every size from a 62-point reference and clips the ring view to an annulus.
 */
using Windows.Foundation;
using System;
using System.Numerics;
using Acheron;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;

namespace IxvoTia;

public class DashboardAvatarView : AEView
{

	public const double referenceRingOuter = 62.0;
	public const double referenceIconSize = 50.0;
	public const double referenceRingWidth = 6.0;
	public const double referenceVideoBottomDy = 28.5;
	public const double referenceScreenWidth = 393.0;
	public const double referenceScreenHeight = 852.0;

	public readonly AEView ringView;
	public readonly VideoView ringVideoView;
	public readonly ImageView iconView;

	readonly Scope scope;
	/// <summary>
	/// Last count received from the calls flow. It starts at 0, so the first nonzero count starts
	/// the ring.
	/// </summary>
	int previousActiveCount;
	/// <summary>
	/// Read by the fade-out callback in stopDazzle to tell whether a start came in while the ring
	/// was fading out.
	/// </summary>
	bool isDazzling;

	public DashboardAvatarView()
	{
		ringView = new AEView();
		iconView = new ImageView(Daltalia.appIconImage) { contentMode = ImageView.ContentMode.scaleAspectFill };
		scope = new Scope();

		ringVideoView = new VideoView(Theme.isDark ? "LiveWaveDark" : "LiveWaveLight", true);
		ringVideoView.IsHitTestVisible = false;
		ringView.addSubview(ringVideoView);

		ringView.alpha = 0;
		this.addSubview(ringView);
		this.addSubview(iconView);

		// The subscription is tied to scope, so it runs for as long as that scope keeps it.
		Observers.calls.activeCallsFlow.sink(scope, calls => refreshDazzle(calls.Count));
	}

	public void colorSubviews()
	{
		ringVideoView.loadVideo(Theme.isDark ? "LiveWaveDark" : "LiveWaveLight");
	}

	void refreshDazzle(int count)
	{
		// Only a change between zero and nonzero reacts, so going from two calls to three or
		// repeating the same count does nothing.
		int previous = previousActiveCount;
		previousActiveCount = count;
		if ((count > 0) == (previous > 0)) {
			return;
		}
		if (count > 0) {
			startDazzle();
		} else {
			stopDazzle();
		}
	}

	void startDazzle()
	{
		isDazzling = true;
		// Resets to fully transparent so each start fades in from zero, even if a fade-out was
		// still running.
		ringView.alpha = 0;
		// Rewinds the video so every activation plays it from the start.
		ringVideoView.player.PlaybackSession.Position = TimeSpan.Zero;
		ringVideoView.player.Play();
		ViewAnimation.animate(0.6, () => ringView.alpha = 1);
		animateIcon();
	}

	void stopDazzle()
	{
		isDazzling = false;
		ViewAnimation.animate(0.6, () => ringView.alpha = 0, () => {
			// A start during the 0.6-second fade-out sets isDazzling back to true, so this check
			// keeps the newly started video from being paused.
			if (!isDazzling) {
				ringVideoView.player.Pause();
			}
		});
		animateIcon();
	}

	void animateIcon()
	{
		var visual = ElementCompositionPreview.GetElementVisual(iconView);
		// Scaling happens around the visual's CenterPoint, so it is set to the icon's middle to
		// make the icon shrink in place.
		visual.CenterPoint = new Vector3((float) iconView.width / 2.0f, (float) iconView.height / 2.0f, 0);
		var animation = visual.Compositor.CreateVector3KeyFrameAnimation();
		// Dips to 95% at about 46% of the 480 ms run (about 221 ms), then returns to full size.
		animation.InsertKeyFrame(0.46f, new Vector3(0.95f, 0.95f, 1));
		animation.InsertKeyFrame(1, Vector3.One);
		animation.Duration = TimeSpan.FromMilliseconds(480.0);
		visual.StartAnimation("Scale", animation);
	}

	public override void layoutSubviews()
	{
		double size = Math.Min(this.width, this.height);
		// Every measure is relative to the 62-point reference ring. For size 124, scale is 2, the
		// icon is 100, and the ring is 12 wide.
		double scale = size / referenceRingOuter;
		double iconSize = referenceIconSize * scale;
		double ringWidth = referenceRingWidth * scale;

		ViewAcheron.center(iconView, 0, 0, iconSize, iconSize);
		iconView.cornerRadius = iconSize / 2;

		ViewAcheron.center(ringView, 0, 0, size, size);
		// The video is sized to a 393×852 reference screen times scale, which is far larger than
		// the ring, and is positioned from the bottom by 28.5×scale.
		ViewAcheron.bottom(ringVideoView,
			0,
			referenceVideoBottomDy * scale,
			referenceScreenWidth * scale,
			referenceScreenHeight * scale);

		var visual = ElementCompositionPreview.GetElementVisual(ringView);
		var device = CanvasDevice.GetSharedDevice();
		float cx = (float) size / 2.0f;
		float r = (float) size / 2.0f;
		var outerPath = Win2DUno.CreateEllipse(device, cx, cx, r, r);
		var innerPath = Win2DUno.CreateEllipse(device, cx, cx, r - (float) ringWidth, r - (float) ringWidth);
		// Excluding the inner circle from the outer one leaves a band. At size 124 the radii are
		// 62 and 50, so only a 12-point ring of the video stays visible.
		var geo = Win2DUno.CombineWith(outerPath, innerPath, Matrix3x2.Identity, CanvasGeometryCombine.Exclude);
		ViewCorners.clip(visual, geo);
	}
}

/*
 * Serves as a thin vertical divider that toggles the sidebar on double-tap and reports horizontal
 * drags. A press captures the pointer and records its x position; on release, a drag of at least
 * 24 scaled units calls onDrag with its direction.
 */
using System;
using Acheron;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;

namespace IxvoTia;

public class DesktopSidebarDivider : AEView
{

	public Action? onToggle;
	public Action<bool>? onDrag;

	readonly ColorView line;
	/// <summary>
	/// Null when no press is in progress. It holds the window-relative x position where the press
	/// began.
	/// </summary>
	double? dragStart;

	public DesktopSidebarDivider()
	{
		line = new ColorView(ColorAcheron.clear) { IsHitTestVisible = false };
		this.addSubview(line);
		ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.SizeWestEast);
		DoubleTapped += (a, b) => onToggle?.Invoke();
		PointerPressed += (a, e) => {
			dragStart = e.GetCurrentPoint(null).Position.X;
			CapturePointer(e.Pointer);
		};
		PointerReleased += (a, e) => {
			if (dragStart is double start) {
				// The sign is flipped in right-to-left layouts so that true always means a drag
				// toward the content's trailing side. In LTR, a drag from 100 to 140 gives dx of
				// 40.
				double dx = (e.GetCurrentPoint(null).Position.X - start) * (Screen.layoutIsRTL ? -1 : 1);
				// Shorter movements are treated as clicks and report nothing.
				if (Math.Abs(dx) >= Units.s(24)) {
					onDrag?.Invoke(dx > 0);
				}
			}
			// Cleared after every release, so a release without a matching press is ignored.
			dragStart = null;
			ReleasePointerCapture(e.Pointer);
		};

		AutomationProperties.SetName(this, "Assistants".localized);
		AutomationProperties.SetAutomationId(this, "desktop.sidebarDivider");
		colorSubviews();
		ActualThemeChanged += (a, b) => colorSubviews();
	}

	void colorSubviews()
	{
		line.backgroundColor = Theme.separator;
	}

	public override void layoutSubviews()
	{
		// The visible line is half a scaled unit wide, centered in the view. The rest of the
		// view's width still takes hits and shows the resize cursor.
		ViewAcheron.center(line, 0, 0, Units.s(0.5), this.height);
	}
}

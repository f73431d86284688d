/*
 * Keeps a single accessory view pinned to the bottom of the controller's view at the accessory's
 * anticipated height. The screenHeight and accessoryHeight setters run layoutAll only when the
 * value actually changes. reloadAccessory recomputes the height, stores it and places the view
 * again. The two programmatic methods move focus into or out of the accessory's text field.
 */
using System.Collections.Generic;

using Microsoft.UI.Xaml.Media;

using Acheron;
using static Acheron.ViewAcheron;
using static Acheron.ColorAcheron;

namespace IxvoTia;

public class DanceViewController : DMViewController {
	public AccessoryView fakeAccessoryView => realAccessoryView;
	public readonly AccessoryView realAccessoryView = new AccessoryView();
	/// <summary>
	/// Both this list and fakeAccessoryView return the same single instance.
	/// </summary>
	public IReadOnlyList<AccessoryView> accessories => [realAccessoryView];

	private double realScreenHeight = Screen.height;
	public double screenHeight {
		get => realScreenHeight;
		set {
			// Equal values return early, which avoids a redundant layout pass.
			if (realScreenHeight == value) return;
			realScreenHeight = value;
			layoutAll();
		}
	}

	private double realAccessoryHeight = AccessoryView.minHeight;
	public double accessoryHeight {
		get => realAccessoryHeight;
		set {
			if (realAccessoryHeight == value) return;
			realAccessoryHeight = value;
			layoutAll();
		}
	}

	public virtual void layoutAll() {
		realAccessoryView.bottom(
			0, 0, view.width, realAccessoryView.anticipatedHeight
		);
	}

	public void reloadAccessory() {
		realAccessoryView.reloadHeight();
		// This assignment lays out only when the height changed, so the explicit placement that
		// follows also covers the case where it did not.
		accessoryHeight = realAccessoryView.anticipatedHeight;
		realAccessoryView.bottom(
			0, 0, view.width, realAccessoryView.anticipatedHeight
		);
	}

	public void programmaticallyInvoke() => realAccessoryView.mitraField.becomeFirstResponder();
	public void programmaticallyDismiss() => realAccessoryView.mitraField.resignFirstResponder();

	public override void layoutSubviews() {
		base.layoutSubviews();
		realAccessoryView.bottom(
			0, 0, view.width, realAccessoryView.anticipatedHeight
		);
	}
}

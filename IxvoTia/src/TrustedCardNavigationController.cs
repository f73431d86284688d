/*
 * A navigation controller that runs the supplied callback once, when it disappears because it is
 * being dismissed.
 */
using System;

using Acheron;

namespace IxvoTia {
	internal sealed class TrustedCardNavigationController : AENavigationController {
		Action? onDismissed;

		public TrustedCardNavigationController(AEViewController root, Action onDismissed) : base(root) {
			this.onDismissed = onDismissed;
		}

		public override void viewDidDisappear(bool animated) {
			base.viewDidDisappear(animated);
			if (!isBeingDismissed) return;
			onDismissed?.Invoke();
			// Clearing the callback keeps any later disappearance from running it again.
			onDismissed = null;
		}
	}
}

/*
 * Wraps an AssistantAvatarMotionView and pauses or resumes its motion from app lifecycle
 * notifications and Loaded/Unloaded events. Becoming active and loading both go through
 * updatePresentationVisibility, which resumes only when the view is in a visual tree and the app
 * is active. Resigning active and unloading pause directly.
 */
using System;
using Acheron;

namespace IxvoTia
{
	/// <summary>Animated assistant avatar that runs only while the app is active and the view is loaded.</summary>
	public class MitraCircle : AEView
	{
		private Image avatarImage;
		private readonly AssistantAvatarMotionView avatarMotionView = new AssistantAvatarMotionView();
		private string avatarId = AssistantAvatar.defaultId;
		private readonly Scope scope = new Scope();

		public MitraCircle()
		{
			avatarMotionView.load(AssistantAvatar.defaultId, AssistantAvatar.image(AssistantAvatar.defaultId, "Mitra", Units.s(50)));
			this.addSubview(avatarMotionView);
			// The subscriptions are held by scope, and the handlers receive the circle as an
			// argument instead of capturing it.
			NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, this, (circle, _) => circle.updatePresentationVisibility());
			NotificationCenter.publisher(ApplicationLifecycle.willResignActive).sink(scope, this, (circle, _) => circle.avatarMotionView.pause());
			Loaded += (_, _) => updatePresentationVisibility();
			Unloaded += (_, _) => avatarMotionView.pause();
		}
		
		public void loadAvatar(string id, Image image)
		{
			// Reloading the same built-in avatar is skipped once an image has been set, while
			// custom avatars always reload.
			if(id == avatarId && !AssistantAvatar.isCustom(id) && avatarImage != null) { return; }
			avatarId = id;
			avatarImage = image;
			avatarMotionView.load(id, image);
		}

		private void updatePresentationVisibility()
		{
			if(XamlRoot == null || ApplicationLifecycle.applicationState != ApplicationState.active) {
				avatarMotionView.pause();
			} else {
				avatarMotionView.resume();
			}
		}

		public override void layoutSubviews()
		{
			// The avatar is square, capped at 56 units and at the smaller side; a 40×80 view gives
			// 40.
			var side = Math.Min(Units.s(56), Math.Min(this.width, this.height));
			avatarMotionView.center(0, 0, side, side);
		}
	}
}

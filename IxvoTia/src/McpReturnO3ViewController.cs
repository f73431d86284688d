/*
 * Shows a welcome screen with two icon tiles joined by three dots. Its copy is decided by what
 * configure stored. configure keeps the client name and the assistant name, and it keeps a return
 * URL only when the client name is non-empty and the url parses as absolute. apply then does one
 * of two things: it offers "Open <client>" as the main button with chat on the skip button, or it
 * makes chat the main button and hides skip. configure can run before the view loads, in which
 * case viewDidLoad calls apply, or after, in which case it applies at once.
 */
using System;
using Acheron;

namespace IxvoTia {
	/// The "You're all set" welcome step a user confirms after signing up from the web, offering to
	/// go back to the AI app they came from or to chat here.
	public class McpReturnO3ViewController : O3ViewController {
		
		/// <summary>
		/// Null means there is no app to offer a way back to.
		/// </summary>
		public Uri returnURL { get; private set; }
		
		private string client = "";
		private string assistantName = "";
		
		private readonly ImageView mitraTile = new ImageView(Daltalia.appIconImage) { contentMode = ImageView.ContentMode.scaleAspectFill };
		private readonly AEView appTile = new AEView();
		private readonly ImageView appLogo = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
		private readonly AEView[] dots = new AEView[] { new AEView(), new AEView(), new AEView() };
		
		public McpReturnO3ViewController() : base(O3ViewController.Mode.mcpReturn) {
		}
		
		public void configure(string client, string url, string assistantName) {
			this.client = client;
			this.assistantName = assistantName;
			// An empty client or a relative or malformed url leaves this null, and the screen
			// falls back to its generic copy.
			returnURL = (client.Length > 0 && Uri.TryCreate(url, UriKind.Absolute, out Uri parsedURL)) ? parsedURL : null;
			if (isViewLoaded) {apply();}
		}
		
		private void apply() {
			// Without an assistant name the chat button just reads "Continue".
			string chatTitle = (assistantName.Length == 0 ? "Continue".localized : StringAcheron.format("Chat with %@".localized, new object[] { assistantName }));
			// The image name is the client with spaces removed, so "My App" looks up "AIAppMyApp",
			// falling back to the generic image.
			appLogo.image = Image.named("AIApp" + client.Replace(" ", "")) ?? Image.named("AIAppGeneric");
			if (returnURL != null) {
				instructionLabel.text = "You're all set".localized;
				noteLabel.text = StringAcheron.format("Your account is ready. Head back to %@ to link Mitra, or chat here.".localized, new object[] { client });
				setDoButtonTitle(StringAcheron.format("Open %@".localized, new object[] { client }));
				skipButton.title = chatTitle;
				skipButton.isHidden = false;
			}else{
				instructionLabel.text = "You're all set".localized;
				noteLabel.text = "Your account is ready. Head back to your AI app to link Mitra, or chat here.".localized;
				setDoButtonTitle(chatTitle);
				skipButton.isHidden = true;
			}
		}
		
		protected override double displayHeight => Units.s(132);
		
		public override void colorSubviews() {
			base.colorSubviews();
			foreach (AEView dot in dots) {
				dot.backgroundColor = Theme.textSubtle;
			}
		}
		
		public override void viewDidLoad() {
			base.viewDidLoad();
			displayView.contentView.addSubview(mitraTile);
			appTile.backgroundColor = ColorAcheron.white;
			displayView.contentView.addSubview(appTile);
			displayView.contentView.addSubview(appLogo);
			foreach (AEView dot in dots) {
				displayView.contentView.addSubview(dot);
			}
			colorSubviews();
			apply();
		}
		
		public override void viewDidLayoutSubviews() {
			base.viewDidLayoutSubviews();
			mitraTile.center(-Units.s(80), 0, Units.s(72), Units.s(72));
			mitraTile.cornerRadius = Units.s(18);
			appTile.center(Units.s(80), 0, Units.s(72), Units.s(72));
			appTile.cornerRadius = Units.s(18);
			appLogo.center(Units.s(80), 0, Units.s(40), Units.s(40));
			for (int index = 0; index < dots.Length; index++) {
				// Index 0, 1 and 2 are centered at -s(16), 0 and s(16), between the tiles at
				// ±s(80). A radius of half the s(6) size makes each dot a circle.
				dots[index].center(Units.s(16 * (index - 1)), 0, Units.s(6), Units.s(6));
				dots[index].cornerRadius = Units.s(3);
			}
		}
	}
}

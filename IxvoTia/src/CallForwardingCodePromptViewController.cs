/*
 * Shows one forwarding dial prompt as a sheet: step, title, description and icon, plus the code, a
 * carrier-block note and a copy button when prompt.code is non-empty. The sheet has three exits.
 * Continue reports onContinue(true), Nevermind reports onCancel, and Done, which appears only
 * after copying, reports onContinue(false). Each button sets didAct before dismissing, so
 * presentationControllerDidDismiss raises onCancel only when the sheet is closed some other way.
 * layoutSubviews stacks the views top-down, and the code-related views get zero height when there
 * is no code, so the views below close the gap.
 */
namespace IxvoTia;

public class CallForwardingCodePromptViewController : DMViewController
{
		readonly ForwardingDialPrompt prompt;
		readonly Action<bool> onContinue;
		readonly Action onCancel;
		/// <summary>
		/// Set by every button before dismiss; presentationControllerDidDismiss checks it so a
		/// button exit is not also reported as a cancel.
		/// </summary>
		bool didAct = false;
		/// <summary>
		/// Flips to true on copy and is never reset, so later colorSubviews passes keep the copied
		/// title and subtle colour.
		/// </summary>
		bool hasCopiedCode = false;

		/// <summary>
		/// Two thirds of the screen, capped at 560 scaled units; a 600-high screen gives 396.
		/// </summary>
		public static double preferredHeight => Math.Min(Screen.height * 0.66, Units.s(560));

		public CallForwardingCodePromptViewController(ForwardingDialPrompt prompt, Action<bool> onContinue, Action onCancel = null)
		{
				this.prompt = prompt;
				this.onContinue = onContinue;
				this.onCancel = onCancel;
		}

		readonly Label stepLabel = new Label(){};
		readonly Label titleLabel = new Label(){ numberOfLines = 0 };
		readonly Label descriptionLabel = new Label(){ numberOfLines = 0 };
		readonly Label codeLabel = new Label(){};
		readonly Label blockNoteLabel = new Label(){ numberOfLines = 0 };
		readonly ImageView iconImageView = new ImageView { contentMode = Acheron.ImageView.ContentMode.scaleAspectFit };
		readonly AEButton gotItButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		readonly AEButton copyButton = AEButtonMitra.mitraSystem();
		readonly AEButton nevermindButton = AEButtonMitra.mitraSystem();
		readonly AEButton doneButton = AEButtonMitra.mitraSystem();

		/// <summary>
		/// onCancel is optional here, so a missing handler just makes this a no-op.
		/// </summary>
		public override void presentationControllerDidDismiss()
		{
				if (!didAct)
						onCancel?.Invoke();
		}

		void applyCopyButtonStyle()
		{
				copyButton.title = hasCopiedCode ? "Code copied".localized : "Copy code to dial manually".localized;
				copyButton.pen = new Pen(FontDaltalia.regular(14 * Units.S), (hasCopiedCode ? Theme.textSubtle : ColorMitra.mitraAccentText));
		}

		void applyGotItButtonStyle()
		{
				gotItButton.title = "Continue".localized;
				gotItButton.fillColor = Theme.backControl;
				gotItButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
		}

		public override void setupSubviews()
		{
				base.setupSubviews();
				stepLabel.text = prompt.step;
				view.addSubview(stepLabel);
				titleLabel.text = prompt.title;
				view.addSubview(titleLabel);
				descriptionLabel.text = prompt.description;
				view.addSubview(descriptionLabel);
				// Falls back to a built-in symbol when the named asset or its rendered variant
				// comes back null.
				iconImageView.image = Image.named(prompt.imageAssetName)?.withRenderingMode(true) ?? ImageDaltalia.daltalia("phone.arrow.right.fill");
				view.addSubview(iconImageView);
				applyGotItButtonStyle();
				gotItButton.addAction(() =>
				{
						didAct = true;
						// The callback runs after the dismissal completes; true separates this
						// exit from Done's false.
						dismiss(completion: () => onContinue(true));
				});
				view.addSubview(gotItButton);
				codeLabel.text = prompt.code;
				// prompt.code must be non-null because .Length is read; empty code hides the code,
				// copy button and note, and layoutSubviews also gives them zero height.
				codeLabel.isHidden = prompt.code.Length == 0;
				copyButton.isHidden = prompt.code.Length == 0;
				view.addSubview(codeLabel);
				blockNoteLabel.text = "Some carriers block this code as a suspicious link. If that happens, tap Copy and dial it in the Phone app.".localized;
				blockNoteLabel.isHidden = prompt.code.Length == 0;
				view.addSubview(blockNoteLabel);
				copyButton.addAction(() =>
				{
						Pasteboard.general.@string = prompt.code;
						hasCopiedCode = true;
						applyCopyButtonStyle();
						// Copy is one-shot: the button stops responding, Done replaces Nevermind
						// in the same frame, and after 2 s the button fades over 0.3 s while
						// keeping its frame, so nothing below moves.
						copyButton.isUserInteractionEnabled = false;
						nevermindButton.isHidden = true;
						doneButton.isHidden = false;
						DispatchQueue.main.asyncAfter(2, () => ViewAnimation.animate(0.3, () => copyButton.alpha = 0));

				});
				view.addSubview(copyButton);

				// Even when shown, Nevermind is hidden again once the code is copied.
				nevermindButton.isHidden = !prompt.showsNevermind;
				nevermindButton.addAction(() =>
				{
						didAct = true;
						dismiss(completion: () => onCancel?.Invoke());
				});
				view.addSubview(nevermindButton);

				// Only the copy action reveals this button.
				doneButton.isHidden = true;
				doneButton.addAction(() =>
				{
						didAct = true;
						dismiss(completion: () => onContinue(false));
				});
				view.addSubview(doneButton);
		}

		public override void colorSubviews()
		{
				base.colorSubviews();
				view.backgroundColor = Theme.backMain;
				iconImageView.tintColor = ColorMitra.mitraAccentText;
				applyGotItButtonStyle();
				applyCopyButtonStyle();
				nevermindButton.title = "Nevermind".localized;
				nevermindButton.pen = new Pen(FontDaltalia.regular(14 * Units.S), Theme.textSubtle);
				doneButton.title = "I've dialed it, I'm done".localized;
				doneButton.pen = new Pen(FontDaltalia.medium(15 * Units.S), ColorMitra.mitraAccentText);
		}

		public override void layoutSubviews()
		{
				base.layoutSubviews();
				var contentWidth = view.width - Units.s(48);
				stepLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);
				titleLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textBold);
				descriptionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle);
				// The monospaced pen is fitted to prompt.code at content width before the label is
				// placed.
				codeLabel.pen = new Pen(new Font(new Microsoft.UI.Xaml.Media.FontFamily("Cascadia Mono"), 20 * Units.S, Microsoft.UI.Text.FontWeights.SemiBold), Theme.textBold).fitting(prompt.code, contentWidth, 0.5);
				blockNoteLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle);

				// Each view's top is the previous view's bottomEdge plus a gap; the width is the
				// view width minus 48 scaled units.
				stepLabel.top(0, Units.s(18), contentWidth, stepLabel.textHeight(contentWidth), false);
				titleLabel.top(0, stepLabel.bottomEdge + Units.s(8), contentWidth, titleLabel.textHeight(contentWidth), false);
				descriptionLabel.top(0, titleLabel.bottomEdge + Units.s(16), contentWidth, descriptionLabel.textHeight(contentWidth), false);
				iconImageView.top(0, descriptionLabel.bottomEdge + Units.s(16), Units.s(56), Units.s(56), false);
				// Zero height for empty code makes the note and the buttons below move up.
				codeLabel.top(0, iconImageView.bottomEdge + Units.s(10), contentWidth, prompt.code.Length == 0 ? 0 : Units.s(28), false);
				blockNoteLabel.top(0, codeLabel.bottomEdge + Units.s(8), contentWidth, prompt.code.Length == 0 ? 0 : blockNoteLabel.textHeight(contentWidth), false);
				gotItButton.top(0, blockNoteLabel.bottomEdge + Units.s(16), contentWidth, Units.s(54), false);
				gotItButton.radius = Units.s(27);
				copyButton.top(0, gotItButton.bottomEdge + Units.s(16), contentWidth, prompt.code.Length == 0 ? 0 : Units.s(40), false);
				// Nevermind and Done share one frame; the copy action keeps only one of them
				// visible.
				nevermindButton.top(0, copyButton.bottomEdge + Units.s(14), contentWidth, Units.s(40), false);
				doneButton.top(0, copyButton.bottomEdge + Units.s(14), contentWidth, Units.s(40), false);
		}

}

/*
 * Shows a single-choice list of option rows, one per Source, in a random order fixed when the
 * controller is built, with other always last. Tapping a row sets chosenSource, marks only that
 * row as chosen and enables the Finish button, which starts disabled and dimmed. Row heights come
 * from preferredHeight, which both displayHeight and the layout pass use, so the card and its rows
 * agree. The instruction label and the card scroll, while Finish and skip stay in front near the
 * bottom. An extension block gives each Source its raw name and its localized title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Automation;

namespace IxvoTia {
	/// "How did you hear about us?" step of the onboarding. The answer is a single tap.
	public class HeardAboutO3ViewController : O3ViewController {
		
		/// <summary>
		/// rawValue is the member name as written, so renaming a member changes that value.
		/// </summary>
		public enum Source {
			appStoreSearch, google, aiSearch, reddit, productHunt, social, friend, other
		}
		
		private readonly List<HeardAboutOptionView> optionViews;
		public Source? chosenSource { get; private set; }
		
		private readonly AEScrollView contentScrollView = new AEScrollView();
		
		/// <summary>
		/// Sorting on random keys shuffles every source except other, and appending other
		/// afterwards keeps it at the end in every order.
		/// </summary>
		public HeardAboutO3ViewController() : base(O3ViewController.Mode.heardAbout) {
			IEnumerable<Source> orderedSources = Enum.GetValues<Source>()
				.Where(source => source != Source.other)
				.OrderBy(_ => Random.Shared.Next())
				.Append(Source.other);
			optionViews = orderedSources.Select(source => new HeardAboutOptionView(source)).ToList();
		}
		
		/// <summary>
		/// The s(16) adds s(8) above the first row and s(8) below the last. The width formula
		/// matches viewDidLayoutSubviews, so the measured heights equal the laid-out ones.
		/// </summary>
		protected override double displayHeight {
			get {
				return Units.s(16) + optionViews.Sum(optionView => optionView.preferredHeight(Math.Min(Units.s(354), view.width - Units.s(32))));
			}
		}
		
		public override void colorSubviews() {
			base.colorSubviews();
			foreach (HeardAboutOptionView optionView in optionViews) {
				optionView.colorSubviews();
			}
		}
		
		public override void viewDidLoad() {
			instructionLabel.text = "How did you hear about us?".localized;
			doButton.title = "Finish".localized;
			base.viewDidLoad();
			// The instruction label and the card go inside the scroll view's content so they
			// scroll. The skip and do buttons are brought to the front so the scroll view doesn't
			// cover them.
			view.addSubview(contentScrollView);
			view.bringSubviewToFront(skipButton);
			view.bringSubviewToFront(doButton);
			contentScrollView.contentView.addSubview(instructionLabel);
			contentScrollView.contentView.addSubview(displayView);
			noteLabel.isHidden = true;
			instructionLabel.numberOfLines = 0;
			doButton.titleLabel.numberOfLines = 2;
			setDoButtonEnabled(false);
			foreach (HeardAboutOptionView optionView in optionViews) {
				displayView.contentView.addSubview(optionView);
				// Each pass of a foreach loop gets its own optionView variable, so every action
				// reports its own row.
				optionView.addAction(() => onOptionTapped(optionView));
			}
		}
		
		public override void viewDidLayoutSubviews() {
			base.viewDidLayoutSubviews();
			double contentWidth = Math.Min(Units.s(354), view.width - Units.s(32));
			// The top s(96) is reserved, along with room at the bottom for the buttons and the
			// safe-area inset.
			contentScrollView.top(0, Units.s(96), view.width, view.height - Units.s(96) - Units.s(92) - safeAreaInsets.bottom - Units.s(48));
			instructionLabel.top(0, 0, contentWidth, instructionLabel.textHeight(contentWidth));
			displayView.top(0, instructionLabel.bottomEdge + Units.s(24), contentWidth, displayHeight);
			// Rows are stacked from s(8) down, each starting at the previous row's bottom edge.
			double optionOriginY = Units.s(8);
			foreach (HeardAboutOptionView optionView in optionViews) {
				optionView.top(0, optionOriginY, contentWidth, optionView.preferredHeight(contentWidth));
				optionOriginY = optionView.bottomEdge;
			}
			double pinnedDoBottom = view.height - safeAreaInsets.bottom - Units.s(24) - Units.s(40) - Units.s(8) - Units.s(44);
			// Adding s(96) turns the card's bottom into view coordinates. A short list keeps
			// Finish s(24) under the card, and a long list pins it at pinnedDoBottom, which leaves
			// room for skip and the safe area below.
			doButton.top(0, Math.Min(Units.s(96) + displayView.bottomEdge + Units.s(24), pinnedDoBottom), contentWidth, Units.s(44));
			skipButton.top(0, doButton.bottomEdge + Units.s(8), contentWidth, Units.s(40));
			contentScrollView.contentHeight = displayView.bottomEdge + Units.s(16);
		}
		
		private void onOptionTapped(HeardAboutOptionView tapped) {
			chosenSource = tapped.source;
			foreach (HeardAboutOptionView optionView in optionViews) {
				// Reference comparison leaves exactly one row chosen. Tapping the chosen row again
				// keeps it chosen.
				optionView.isChosen = ReferenceEquals(optionView, tapped);
			}
			setDoButtonEnabled(true);
		}
		
		private void setDoButtonEnabled(bool enabled) {
			doButton.isEnabled = enabled;
			doButton.alpha = (enabled ? 1 : 0.4);
		}
	}
	
	/// A single selectable option on the `HeardAboutO3ViewController`.
	public class HeardAboutOptionView : AEView {
		
		public readonly HeardAboutO3ViewController.Source source;
		private readonly Label label = new Label { numberOfLines = 0 };
		private readonly ImageView checkView = new ImageView(ImageDaltalia.daltalia("CheckMark")?.withRenderingMode(true));
		
		public HeardAboutOptionView(HeardAboutO3ViewController.Source source) {
			checkView.isHidden = true;
			this.source = source;
			label.text = source.title;
			addSubview(label);
			addSubview(checkView);
			// Assistive technologies read the same localized title that the label shows.
			AutomationProperties.SetName(this, source.title);
			colorSubviews();
		}
		
		public bool isChosen {
			get;
			set {
				// The setter shows the check mark, sets the accessibility status to "Selected" or
				// to empty, then requests layout so layoutSubviews switches the label's weight and
				// color.
				field = value;
				checkView.isHidden = !value;
				AutomationProperties.SetItemStatus(this, value ? "Selected".localized : "");
				colorSubviews();
			}
		}
		
		public void colorSubviews() {
			checkView.tintColor = Theme.textTitle;
			setNeedsLayout();
		}
		
		public double preferredHeight(double width) {
			// The text is measured in the heavier chosen font at the label's width (width minus
			// s(56)), rounded up, plus s(12), with a floor of s(40). Because the chosen font is
			// used, a row's height stays the same when it becomes selected.
			return Math.Max(Units.s(40), Math.Ceiling(new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.natural).size(label.text ?? "", width - Units.s(56), 0).Height) + Units.s(12));
		}
		
		public override void layoutSubviews() {
			label.pen = new Pen(isChosen ? FontDaltalia.medium(17 * Units.S) : FontDaltalia.regular(17 * Units.S), isChosen ? Theme.textTitle : Theme.textBold, Alignment.natural);
			label.left(Units.s(16), 0, width - Units.s(56), height);
			checkView.right(-Units.s(16), 0, Units.s(16), Units.s(16));
		}
	}
	
	public static class HeardAboutSourceExtensions {
		extension(HeardAboutO3ViewController.Source source) {
			public string rawValue => source.ToString();
			
			/// The copy shown on this screen.
			public string title {
				get {
					switch (source) {
					case HeardAboutO3ViewController.Source.appStoreSearch: return "App Store search".localized;
					case HeardAboutO3ViewController.Source.google: return "Google".localized;
					case HeardAboutO3ViewController.Source.aiSearch: return "AI search (ChatGPT, Claude, Grok)".localized;
					case HeardAboutO3ViewController.Source.reddit: return "Reddit".localized;
					case HeardAboutO3ViewController.Source.productHunt: return "Product Hunt".localized;
					case HeardAboutO3ViewController.Source.social: return "Social media".localized;
					case HeardAboutO3ViewController.Source.friend: return "Friend or colleague".localized;
					// The default branch covers other.
					default: return "Other".localized;
					}
				}
			}
		}
	}
}

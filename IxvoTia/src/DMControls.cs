/*
 * Provides base view controllers and views for screens built on Acheron over WinUI.
 * DMViewController drives setup through viewDidLoad, then setupSubviews, then colorSubviews,
 * re-colors on theme change, and in viewDidLayoutSubviews places an optional desktop search bar
 * with a fade behind it, raises the top safe-area inset to clear them, and then calls the
 * subclass's layoutSubviews. DMTableViewController adds a table that is its own data source and
 * delegate, with overridable defaults. FringeView paints a solid band that fades to transparent,
 * and MitraWebPresenter opens URLs, re-signing media links first. ComposerAccessoryView and
 * KeyboardDanceController pin a message field to the bottom of a host view and keep the scroll
 * content inset above it.
 */
using System;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
	/**An approach where the inherited view controller leads the way, rather than the user specifying standard subviews and stuff */
	public class DMViewController: AEViewController
	{
		/// <summary>
		/// Created and removed together with desktopSearchBar in installDesktopSearch; it is null
		/// whenever no search bar is installed.
		/// </summary>
		private FringeView desktopSearchFade;
		/// <summary>
		/// Backing field for topFringeView, filled on first access.
		/// </summary>
		private FringeView _topFringeView;

		public SearchBar desktopSearchBar { get; private set; }
		public virtual bool keepsDesktopSearchInSettings => false;
		/// <summary>
		/// The view width less 32 scaled units, capped at 420. Where Units.s returns its argument,
		/// a 300-wide view gives min(268, 420) = 268, and a 1000-wide view gives 420.
		/// </summary>
		public virtual double desktopSearchWidth => Math.Min(view.width - Units.s(32), Units.s(420));

		public virtual void installDesktopSearch(SearchBar requested)
		{
			// Inside a DesktopSettingsNavigationController the request becomes null unless the
			// subclass keeps search, so any bar already installed is removed.
			SearchBar incoming = navigationController is DesktopSettingsNavigationController
				&& !keepsDesktopSearchInSettings ? null : requested;

			// Installing the same instance again, or null when nothing is installed, returns early
			// so the views are not removed and re-added.
			if (desktopSearchBar == incoming) return;
			desktopSearchBar?.removeFromSuperview();
			desktopSearchFade?.removeFromSuperview();

			desktopSearchBar = incoming;
			// The fade is a 24-unit gradient at full base alpha with hit testing off, so touches
			// reach the content beneath it. It is added before the bar so the bar sits on top.
			desktopSearchFade = incoming == null ? null : new FringeView(Units.s(24), 1) { IsHitTestVisible = false };
			if (desktopSearchFade != null)
				view.addSubview(desktopSearchFade);
			if (desktopSearchBar != null)
				view.addSubview(desktopSearchBar);
			// The next viewDidLayoutSubviews positions the bar and fade and adjusts the top inset.
			view.setNeedsLayout();
		}

		// The solid surface color the fringe and the search island match.
		// Reading this at layout rather than caching at view-load keeps the surfaces
		// in step with the current theme.
		public Windows.UI.Color desktopSurfaceColor
		{
			get
			{
				// Walks up from the view through its superviews and returns the first Panel whose
				// background is a SolidColorBrush with non-zero alpha. Gradients, other brushes
				// and fully transparent colors are skipped, and Theme.backMain is the fallback.
				for (UIElement v = view; v != null; v = v.superview)
					if (v is Microsoft.UI.Xaml.Controls.Panel panel && panel.Background is Microsoft.UI.Xaml.Media.SolidColorBrush brush && brush.Color.A > 0)
						return brush.Color;
				return Theme.backMain;
			}
		}

		//Override for enabling, though calling class needs it too
		public virtual bool showsFringeOnTabSwitch => false;

		/// <summary>
		/// Read only when showsFringeOnTabSwitch is true. When false, a pop from the parent leaves
		/// the fringe alpha unchanged in viewWillDisappear.
		/// </summary>
		public virtual bool showsFringeOnPop => true;

		/// <summary>
		/// Created with a fade height of 0 and a base alpha of 0.9; setupSubviews sets the fade
		/// height to 20 before adding it.
		/// </summary>
		public FringeView topFringeView => _topFringeView ??= new FringeView(0, 0.9);
		
		//Abstraction right here is the viewDidLoad call that a table would have. The important part is the call to super.viewDidLoad, but it is not the only important change!
		public virtual void setupSubviews()
		{
			view.backgroundColor = Theme.backMain;
			// Only owner controllers should set global navigation bar styling.
			// Desktop detail pages must not mutate the shared bar.
			if (ownsNavigationBarStyle && navigationController != null)
				navigationController.navigationBar.titlePen = new Pen(FontDaltalia.book(17 * Units.S), Theme.textTitle);

			// Sets the bar color and reapplies the title pen under the same ownership rule.
			colorNavigationBar();
			if (showsFringeOnTabSwitch)
			{
				topFringeView.IsHitTestVisible = false;
				topFringeView.fadeHeight = 20;
				// Starts invisible. viewWillDisappear raises the alpha to 1 and viewWillAppear
				// animates it back to 0.
				topFringeView.alpha = 0;
				
				view.addSubview(topFringeView);
			}
		}
		
		//Ditto!
		public virtual void colorSubviews() {}

		/// <summary>
		/// Lays out the subclass's own subviews; called from viewDidLayoutSubviews.
		/// </summary>
		public virtual void layoutSubviews() { }

		/// <summary>
		/// Only a DesktopDetailNavigationController opts out, so a null navigationController still
		/// counts as an owner, and every caller checks for null separately.
		/// </summary>
		private bool ownsNavigationBarStyle => !(navigationController is DesktopDetailNavigationController);

		private void colorNavigationBar()
		{
			if (!ownsNavigationBarStyle || navigationController is null) return;
			navigationController.navigationBar.barColor = Theme.backMain;
			navigationController.navigationBar.titlePen = new Pen(FontDaltalia.book(17 * Units.S), Theme.textTitle);
		}

		/// <summary>
		/// Under settings navigation the fringe is hidden and not positioned. Otherwise it takes
		/// the current surface color, moves to the front and spans the top safe inset plus 20: a
		/// top inset of 68 gives an 88-tall fringe.
		/// </summary>
		public void layoutFringeView()
		{
			if (navigationController is DesktopSettingsNavigationController)
			{
				topFringeView.isHidden = true;
				return;
			}

			topFringeView.surfaceColor = desktopSurfaceColor;
			view.bringSubviewToFront(topFringeView);
			topFringeView.top(0, 0, view.width, safeAreaInsets.top + 20);
		}

		/// <summary>
		/// The base load runs first so the view exists, and coloring runs after setup so
		/// colorSubviews can style the subviews that setupSubviews created.
		/// </summary>
		public override void viewDidLoad()
		{
			base.viewDidLoad();
			setupSubviews();
			colorSubviews();
		}

		/// <summary>
		/// Only coloring is redone on a theme change; subviews are not rebuilt.
		/// </summary>
		public override void themeDidChange()
		{
			colorNavigationBar();
			colorSubviews();
		}

		public override void viewDidLayoutSubviews()
		{
			base.viewDidLayoutSubviews();
			if (showsFringeOnTabSwitch) layoutFringeView();

			// With a search bar the inset is 56 + 12 scaled units, which is 68 at a scale of 1,
			// and 0 without one.
			double desktopTopInset = desktopSearchBar is null ? 0 : Units.s(56) + Units.s(12);
			EdgeInsets insets = safeAreaInsets;
			// The inset is written only when a search bar is installed and the value differs,
			// which avoids reassigning it on every layout pass. With no search bar the top inset
			// is left as it is.
			if (insets.top != desktopTopInset && desktopSearchBar != null)
				safeAreaInsets = new EdgeInsets(desktopTopInset, insets.left, insets.bottom, insets.right);
			
			// Subclass layout runs after the inset update, so it reads the adjusted
			// safeAreaInsets.
			layoutSubviews();
			if (desktopSearchBar is SearchBar search)
			{
				// The bar sits at the top-left, 56 units tall. The fade spans the full width from
				// the top down to the bar's bottom edge plus its fade height: with a bottom edge
				// of 56 and a fade of 24 it is 80 tall, its solid part covering the bar and its
				// gradient falling below.
				search.top(0, 0, desktopSearchWidth, Units.s(56));
				SearchBarMitra.applyDesktopField(search);
				if (desktopSearchFade is FringeView fade)
				{
					fade.surfaceColor = desktopSurfaceColor;
					fade.top(0, 0, view.width, search.bottomEdge + fade.fadeHeight);
					view.bringSubviewToFront(fade);
				}
				// The fade is raised first and then the search bar, so the bar ends up above the
				// fade and both sit above the subclass's views.
				view.bringSubviewToFront(search);
			}
		}
		
		public override void viewWillAppear(bool animated)
		{
			base.viewWillAppear(animated);
			if (showsFringeOnTabSwitch)
				// The fringe fades out as the view appears; it is shown again when the view disappears.
				ViewAnimation.animate(0.3, () => topFringeView.alpha = 0);
		}
		public override void viewWillDisappear(bool animated)
		{
			base.viewWillDisappear(animated);
			if (showsFringeOnTabSwitch)
			{
				// The fringe returns to full alpha on any disappearance except a pop from the
				// parent when showsFringeOnPop is false.
				if (isMovingFromParent == false || showsFringeOnPop)
					topFringeView.alpha = 1;
			}
		}
	}
	
	//Adding highlight color
		public class DMTableViewCell : AETableViewCell
		{
			/// <summary>
			/// Inserted at index 0 so it draws beneath the cell content. It stays hidden until
			/// setContextMenuHighlighted(true) is called.
			/// </summary>
			private readonly ColorView focusBackground;
			
			public DMTableViewCell(Style style = Style.@default) : base(style)
			{
				focusBackground = new ColorView(ColorMitra.mitraAccent.alpha(0.24));
				accessoryTint = Theme.checkmarkTint;
				horizontalInset = ScreenSettings.rowInset;
				focusBackground.IsHitTestVisible = false;
				focusBackground.isHidden = true;
				insertSubview(focusBackground, 0);
			}

			public void setContextMenuHighlighted(bool highlighted)
			{
				focusBackground.isHidden = highlighted == false;
			}

			public override void layoutSubviews()
			{
				base.layoutSubviews();
				// Resized to the full cell with rounded corners on every layout pass, so it
				// follows size changes.
				focusBackground.topLeft(0, 0, width, height);
				focusBackground.cornerRadius = Units.s(10);
			}
		}
		
	/**An approach where the inherited view controller leads the way, rather than the user specifying standard subviews and stuff */
	public class DMTableViewController: DMViewController, AETableViewDataSource, AETableViewDelegate
	{		
		public readonly AETableView tableView;
		
		/// <summary>
		/// grouped selects the insetGrouped style, and the table instance is fixed for the
		/// controller's lifetime.
		/// </summary>
		public DMTableViewController(bool grouped = false){
			tableView = new AETableView(grouped ? AETableView.Style.insetGrouped : AETableView.Style.plain);
		}
		
		/// <summary>
		/// The table is added after the base setup. layoutFringeView later brings the fringe above
		/// it when that fringe is enabled.
		/// </summary>
		public override void setupSubviews() {
			base.setupSubviews();
			tableView.Background = null;
			tableView.@delegate = this;
			tableView.dataSource = this;
			tableView.rowHeight = Units.s(88);
			// Separators are hidden by default; applyDesktopRowInsets turns them on.
			tableView.separatorColor = ColorAcheron.clear;
			
			view.addSubview(tableView);
		}
		
		public override void colorSubviews() {
			base.colorSubviews();
			tableView.cardColor = Theme.backControl;
			tableView.selectionColor = ColorMitra.mitraAccent.alpha(0.24);
			
			tableView.headerPen = new Pen(FontDaltalia.medium(14 * Units.S), Theme.textHeader, Alignment.natural);
		}
		
		public override void layoutSubviews()
		{
			base.layoutSubviews();
			// Top-anchored and full height, with its width narrowed by TabletLayout.contentWidth.
			tableView.top(0, 0, TabletLayout.contentWidth(view.width), view.height);
		}

		// Desktop detail lists show separators, inset to line up with the row content.
		public void applyDesktopRowInsets()
		{
			// Call this after viewDidLoad, because setupSubviews sets separatorColor to clear and
			// would undo it.
			tableView.separatorColor = Theme.separator;
			tableView.separatorInsetLeft = ScreenSettings.rowInset;
		}
		
		/// <summary>
		/// The defaults give one section of one row, and cell returns a new blank DMTableViewCell
		/// on each call.
		/// </summary>
		public virtual int numberOfSections(AETableView tableView) => 1;
		public virtual int numberOfRows(AETableView tableView, int section) => 1;
		public virtual UIElement cell(AETableView tableView, IndexPath indexPath) => new DMTableViewCell();
		
		
		
		public virtual string titleForHeader(AETableView tableView, int section) => null;
		public virtual string titleForFooter(AETableView tableView, int section) => null;
		/// <summary>
		/// Defaults to the 88-unit rowHeight set in setupSubviews.
		/// </summary>
		public virtual double heightForRow(AETableView tableView, IndexPath indexPath) => tableView.rowHeight;
		public virtual void didSelectRow(AETableView tableView, IndexPath indexPath) {
		}
		public virtual bool canSelectRow(AETableView tableView, IndexPath indexPath) => true;
		public virtual bool longPressRow(AETableView tableView, IndexPath indexPath, UIElement cell) => false;
		public virtual UIElement viewForHeader(AETableView tableView, int section) => null;
		public virtual double heightForHeader(AETableView tableView, int section) => -1;
		public virtual UIElement viewForFooter(AETableView tableView, int section) => null;
		public virtual double heightForFooter(AETableView tableView, int section) => -1;
		public virtual void willDisplayHeader(AETableView tableView, Label label, int section) {}
		public virtual void didScroll(AETableView tableView) {}
		
	}

	// Opens a URL with the system's default handler. Media links are re-signed
	// right before opening so the link is fresh when it is shown.
	public static class MitraWebPresenter
	{
		/// <summary>
		/// For a media-signing link the method returns at once and launches later on the main queue
		/// with the signed URL, or with the original one if signing yields null. Any other URL
		/// launches directly. sourceView and title are not used.
		/// </summary>
		public static void open(Uri url, UIElement sourceView = null, string title = null)
		{
			string mediaPath = mediaSigningPath(url);
			if (mediaPath != null)
			{
				// Resolve a fresh signature, falling back to the original URL if that fails.
				MediaLog.log(MediaLog.Stage.sign, "openDaltalia resolving " + MediaLog.brief(url));
				// The signing callback is sent to the main queue before launching.
				DaltaliaAPI.signMediaURL(mediaPath, signed => DispatchQueue.main.async(() =>
				{
					if (signed == null)
						MediaLog.log(MediaLog.Stage.sign, "openDaltalia FAILED to resolve " + MediaLog.brief(url));
					launch(signed ?? url);
				}));
				return;
			}
			launch(url);
		}

		public static string assistantName(string assistantId)
		{
			// Returns null for a null id, an unknown assistant, a null name or a name that trims
			// to empty; otherwise it returns the trimmed name.
			if (assistantId is null) return null;
			var name = Observers.assistants.assistant(assistantId)?.name?.Trim();
			return name is { Length: > 0 } ? name : null;
		}

		/// <summary>
		/// The media-signing path for a URL that needs a fresh signature on open,
		/// otherwise <c>null</c>.
		/// </summary>
		private static string mediaSigningPath(Uri url)
		{
			// Only paths ending in "/media/sign" qualify. For ".../media/sign?path=a/b.jpg" the
			// result is "a/b.jpg"; with no path parameter the result is null and open launches the
			// URL directly.
			if (!url.AbsolutePath.EndsWith("/media/sign")) return null;
			return System.Web.HttpUtility.ParseQueryString(url.Query)["path"];
		}

		/// <summary>
		/// The launch operation is not awaited, and its result is discarded.
		/// </summary>
		private static void launch(Uri url) => Windows.System.Launcher.LaunchUriAsync(url);
	}
	
	// Full-screen prompt shown when the installed version must be updated.
	public class ForceUpgradeViewController : AEViewController
	{
		private readonly ImageView iconView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFit };
		private readonly Label titleLabel = new Label { numberOfLines = 0 };
		private readonly Label subtitleLabel = new Label { numberOfLines = 0 };
		private readonly AEButton updateButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);
		private readonly Label versionLabel = new Label();

		public override void viewDidLoad()
		{
			base.viewDidLoad();
			iconView.image = Daltalia.appIconImage;
			view.addSubview(iconView);

			titleLabel.text = "Update Required".localized;
			view.addSubview(titleLabel);

			subtitleLabel.text = "A new version of Mitra is available with important improvements. Please update to continue.".localized;
			view.addSubview(subtitleLabel);

			// The button tracks the updater: enabled state and download progress.
			updateButton.title = "Update Now".localized;
			updateButton.image = ImageDaltalia.daltalia("arrow.up.right");
			updateButton.addAction(Updater.update);
			// The subscription lives as long as scope. Each state change syncs the enabled state
			// with canUpdate and shows progress as a whole percentage in Localization.locale, so
			// 0.42 reads as 42 percent; with no progress the title reverts to "Update Now".
			Updater.stateDidChange.sink(scope, _ =>
			{
				updateButton.isEnabled = Updater.canUpdate;
				updateButton.title = Updater.progress is double p
					? p.ToString("P0", Localization.locale) : "Update Now".localized;
			});
			view.addSubview(updateButton);

			versionLabel.text = $"v{Daltalia.version}";
			view.addSubview(versionLabel);

			applyColors();
		}

		private void applyColors()
		{
			view.backgroundColor = Theme.backMain;
			updateButton.fillColor = Theme.backControl;
			updateButton.tintColor = Theme.textTitle;
		}

		public override void themeDidChange() => applyColors();

		public override void viewDidLayoutSubviews()
		{
			base.viewDidLayoutSubviews();
			// The pens are rebuilt on each layout so they pick up the current theme colors, while
			// applyColors covers the background and button.
			titleLabel.pen = new Pen(FontDaltalia.medium(28 * Units.S), Theme.textBold, Alignment.center);
			subtitleLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
			versionLabel.pen = new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.center);
			updateButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle, Alignment.center);

			double iconSize = Units.s(120);
			// The icon's bottom sits 40 units above the vertical center. Where Units.s returns its
			// argument, an 800-tall view puts its top at 400 - 120 - 40 = 240.
			iconView.top(0, view.height / 2 - iconSize - Units.s(40), iconSize, iconSize);
			iconView.cornerRadius = iconSize * 0.22;

			// Keeps a 32-unit margin on each side, and the labels are measured at this width so
			// wrapped text gets its full height.
			double contentWidth = view.width - Units.s(32) * 2;
			titleLabel.top(0, iconView.bottomEdge + Units.s(32), contentWidth, titleLabel.textHeight(contentWidth));
			subtitleLabel.top(0, titleLabel.bottomEdge + Units.s(12), contentWidth, subtitleLabel.textHeight(contentWidth));
			updateButton.top(0, subtitleLabel.bottomEdge + Units.s(36), Units.s(300), Units.s(56));
			// Anchored 16 units above the bottom safe inset, independent of the stack above it.
			versionLabel.bottom(0, -safeAreaInsets.bottom - Units.s(16), view.width, Units.s(20));
		}
	}
	
	// Colors the surface behind the top-nav buttons
	// Works for light/dark mode as a computed solid. On the wide desktop canvas it
	// inherits the detail column's surface color via topFringeView.surfaceColor.
	public class FringeView: AEView
	{
		public readonly ColorView fixedView = new ColorView(ColorAcheron.clear);
		private readonly GradientView gradientView = new GradientView();

		private double _fadeHeight;
		/// <summary>
		/// The opacity of the solid band and of the gradient's starting color.
		/// </summary>
		public readonly double baseAlpha;

		public double fadeHeight
		{
			get => _fadeHeight;
			set
			{
				_fadeHeight = value;
				setNeedsLayout();
			}
		}

		private Windows.UI.Color _surfaceColor = Theme.backMain;
		/// <summary>
		/// Assigning a color repaints both subviews immediately.
		/// </summary>
		public Windows.UI.Color surfaceColor
		{
			get => _surfaceColor;
			set
			{
				_surfaceColor = value;
				colorSubviews();
			}
		}
		
		public FringeView(double fadeHeight = 0, double baseAlpha = 0.5)
		{
			_fadeHeight = fadeHeight;
			this.baseAlpha = baseAlpha;
			addSubview(fixedView);
			addSubview(gradientView);
			colorSubviews();
			// A theme change repaints using the stored surfaceColor, which does not change by
			// itself. Hosts refresh it during layout through desktopSurfaceColor.
			ActualThemeChanged += (_, _) => colorSubviews();
		}
		
		public void colorSubviews()
		{
			fixedView.backgroundColor = surfaceColor.alpha(baseAlpha);
			// The gradient runs from the band's opacity down to fully transparent, so there is no
			// seam at the join.
			gradientView.colors = new[]{surfaceColor.alpha(baseAlpha), surfaceColor.alpha(0)};
		}
		
		public override void layoutSubviews()
		{
			// The solid band takes the height minus fadeHeight and the gradient fills the rest: an
			// 88-tall view with a fade of 20 gives a 68-tall band and a 20-tall gradient.
			fixedView.top(0, 0, width, height - fadeHeight);
			gradientView.top(0, fixedView.bottomEdge, width, fadeHeight);
		}
	}

	/// <summary>
	/// A fade from transparent at the top to the main background color at the
	/// bottom, placed behind the desktop composer. Recolors on theme change and
	/// ignores touches.
	/// </summary>
	public class DesktopComposerFade: AEView
	{
		private readonly GradientView gradientView = new GradientView();

		public DesktopComposerFade()
		{
			IsHitTestVisible = false;
			addSubview(gradientView);
			colorSubviews();
			ActualThemeChanged += (_, _) => colorSubviews();
		}

		/// <summary>
		/// Goes from a transparent main background to an opaque one.
		/// </summary>
		public void colorSubviews() =>
			gradientView.colors = new[] { Theme.backMain.alpha(0), Theme.backMain };

		public override void layoutSubviews() =>
			gradientView.topLeft(0, 0, width, height);
	}
		
    // The message composer at the bottom of a thread: a message field that
    // hands its trimmed, non-empty text to onSend.
    public class ComposerAccessoryView: AEView, KeyboardDanceAccessory
    {
        public readonly KeyboardField keyboardField;
        public Action<string> onSend;
        public static double minHeight => Units.s(70);

        public KeyboardField danceField => keyboardField;

        public ComposerAccessoryView(string placeholder)
        {
            keyboardField = new KeyboardField();

            backgroundColor = ColorAcheron.clear;
            keyboardField.placeholder = placeholder;
            keyboardField.onSendTapped = sendTapped;
            addSubview(keyboardField);
        }

        void sendTapped()
        {
            // Whitespace-only text is dropped. The field is not cleared here, so any clearing is
            // left to the onSend handler.
            string text = keyboardField.text.Trim();
            if (text.Length == 0) return;

            onSend?.Invoke(text);
        }

        double fieldHeight => keyboardField.anticipatedHeight - Units.s(2);

        /// <summary>
        /// The field height plus 20, never below minHeight. Where Units.s returns its argument, an
        /// anticipated height of 40 gives max(38 + 20, 70) = 70, and one of 100 gives 118.
        /// </summary>
        public double danceHeight => Math.Max(fieldHeight + Units.s(20), minHeight);

        public void reloadDanceHeight() => setNeedsLayout();

        /// <summary>
        /// Copies only the text from the other accessory.
        /// </summary>
        public void danceSync(KeyboardDanceAccessory other)
        {
            keyboardField.text = other.danceField.text;
        }

        public override void layoutSubviews()
        {
            // The field sits 16 units above the bottom edge, 32 narrower than the content width.
            keyboardField.bottom(0, -Units.s(16), TabletLayout.contentWidth(width) - Units.s(32), fieldHeight);
        }
    }
		
		// Places the accessory at the bottom of the host view and keeps the scroll content
		// inset above it. Built from a factory that makes the real and fake accessories.
	    public class KeyboardDanceController
	    {
	        private readonly AEViewController host;
	        private readonly AEView scrollView;
	        public readonly KeyboardDanceAccessory realAccessory;
	        public readonly KeyboardDanceAccessory fakeAccessory;
	        private bool _isAccessoryHidden;
	        private AEView hostView => host.view;

	        public KeyboardDanceAccessory activeAccessory => realAccessory;
	        private AEView real => (AEView)realAccessory;

	        // If the textview is first reponder
	        public bool isKeyboardUp => realAccessory.danceField.textView.isFirstResponder;

	        /// <summary>
	        /// Setting the current value again does nothing. Hiding dismisses the keyboard first,
	        /// then hides the accessory and relayouts, so its height drops out of the content
	        /// inset.
	        /// </summary>
	        public bool isAccessoryHidden
	        {
	            get => _isAccessoryHidden;
	            set
	            {
	                if (_isAccessoryHidden == value)
	                    return;

	                _isAccessoryHidden = value;
	                if (value)
	                    programmaticallyDismiss();
	                real.isHidden = value;
	                hostView.setNeedsLayout();
	            }
	        }

	        public Action<bool> onAccessoryOn;
	        public double contentBottomTrim;
	        public double defaultWidth => hostView.width;

	        public KeyboardDanceController(
	            AEViewController host,
	            AEView scrollView,
	            Func<KeyboardDanceAccessory> makeAccessory)
	        {
	            this.host = host;
	            this.scrollView = scrollView;
	            // The factory is called twice for two separate instances. The fake one is hidden
	            // in setup and never added to the host view here.
	            realAccessory = makeAccessory();
	            fakeAccessory = makeAccessory();
	        }

	        /// <summary>
	        /// Needs the host view to exist, so it runs after the host loads. Its onFocus handler
	        /// replaces any handler already assigned to the text view.
	        /// </summary>
	        public void setup()
	        {
	            ((AEView)fakeAccessory).isHidden = true;
	            hostView.addSubview(real);
	            realAccessory.danceField.textView.onFocus = focused =>
	            {
	                realAccessory.danceField.isKeyboardShowing = focused;
	                onAccessoryOn?.Invoke(focused);
	            };
	            hostView.setNeedsLayout();
	        }

	        public void hostViewWillAppear()
	        {

	        }

	        public void hostViewDidAppear()
	        {
	        }

	        public void hostViewWillDisappear()
	        {

	        }

	        public void hostViewDidLayoutSubviews()
	        {
	            // The accessory is positioned even while hidden. The content inset is its height
	            // minus contentBottomTrim: a danceHeight of 70 with a trim of 10 gives 60, and the
	            // hidden case gives -10.
	            real.bottom(0, 0, hostView.width, realAccessory.danceHeight);
	            hostView.bringSubviewToFront(real);
	            double accessoryHeight = isAccessoryHidden ? 0 : realAccessory.danceHeight;
	            double bottom = accessoryHeight - contentBottomTrim;
	            if (scrollView is AETableView table)
	                table.contentInsetBottom = bottom;
	            // Scroll views keep their top inset but have their left and right insets reset to
	            // 0, while tables get only their bottom inset set.
	            if (scrollView is AEScrollView scroll)
	                scroll.contentInset = new EdgeInsets(scroll.contentInset.top, 0, bottom, 0);
	        }

	        public void hostWillPresentFullScreen()
	        {
	            programmaticallyDismiss();
	        }

	        /// <summary>
	        /// Both accessories re-measure, and then the host relayouts so the content inset
	        /// follows the new height.
	        /// </summary>
	        public void reloadAccessory()
	        {
	            realAccessory.reloadDanceHeight();
	            fakeAccessory.reloadDanceHeight();
	            hostView.setNeedsLayout();
	        }

	        public void programmaticallyInvoke()
	        {
	            realAccessory.danceField.becomeFirstResponder();
	        }

	        public void programmaticallyDismiss()
	        {
	            realAccessory.danceField.resignFirstResponder();
	        }
	    }
}

/*
 * Three bottom-sheet view controllers ask which carrier the user has and report the answer only
 * through the callbacks passed to their constructors. CarrierPromptViewController offers two
 * buttons. CarrierSelectionViewController lists a fixed set of carrier names that a search field
 * filters, and confirms the choice in an alert. CarrierNoteViewController shows a caller-supplied
 * message with Next and Nevermind buttons. Each controller keeps a flag, set by its choice
 * actions, so that closing the sheet without a choice calls the dismiss or cancel callback
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace IxvoTia
{
    public class CarrierPromptViewController : DMViewController
    {
        /// <summary>
        /// Takes 38% of the screen height, capped at the scaled 330. With a screen height of 800
        /// and a scale where the cap exceeds 304, the result is 304.
        /// </summary>
        public static double preferredHeight => Math.Min(Screen.height * 0.38, Units.s(330));
        private readonly Action onTMobile;
        private readonly Action onOther;
        private readonly Action onDismissed;
        /// <summary>
        /// Set by either button before dismissing, so onDismissed runs only when the sheet closes
        /// without a button choice.
        /// </summary>
        private bool didAct;
        public CarrierPromptViewController(Action onTMobile, Action onOther,
            Action onDismissed = null)
        {
            this.onTMobile = onTMobile;
            this.onOther = onOther;
            this.onDismissed = onDismissed;
        }

        public override void presentationControllerDidDismiss()
        {
            if (didAct == false) onDismissed?.Invoke();
        }

        /// <summary>
        /// Called from both setupSubviews and colorSubviews, so titles, fill and text colors are
        /// re-read from Theme whenever colors are refreshed.
        /// </summary>
        private void applyButtonStyles()
        {
            tMobileButton.title = "Just T-Mobile".localized;
            otherButton.title = "Other".localized;
            foreach (var button in new[] { tMobileButton, otherButton })
            {
                button.fillColor = Theme.backControl;
                button.pen = new Pen(FontDaltalia.medium(17 * Units.S),
                    Theme.textTitle, Alignment.center);
            }
        }
        private readonly Label titleLabel = new Label() { numberOfLines = 0 };
        private readonly Label descriptionLabel = new Label() { numberOfLines = 0 };
        private readonly AEButton tMobileButton = AEButtonMitra.mitraGlass();
        private readonly AEButton otherButton = AEButtonMitra.mitraGlass();
        public override void setupSubviews()
        {
            base.setupSubviews();
            titleLabel.text = "Select Your Carrier".localized;
            view.addSubview(titleLabel);
            descriptionLabel.text = "Several carriers use T-Mobile's network. Please select yours.".localized;
            view.addSubview(descriptionLabel);
            applyButtonStyles();
            // The callback goes to dismiss rather than being called here, so it runs as part of
            // dismissing the sheet.
            tMobileButton.addAction(() => { didAct = true; dismiss(true, onTMobile); });
            view.addSubview(tMobileButton);
            otherButton.addAction(() => { didAct = true; dismiss(true, onOther); });
            view.addSubview(otherButton);
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            view.backgroundColor = Theme.backMain;
            applyButtonStyles();
        }

        /// <summary>
        /// Stacks title, description and the two buttons top-down at the view width less a scaled
        /// 48. Each label's height is measured after its pen is set, because textHeight depends on
        /// the font.
        /// </summary>
        public override void layoutSubviews()
        {
            base.layoutSubviews();
            var width = view.width - Units.s(48);
            titleLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textBold, Alignment.center);
            descriptionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
            titleLabel.top(0, Units.s(18), width, titleLabel.textHeight(width));
            descriptionLabel.top(0, titleLabel.bottomEdge + Units.s(12), width, descriptionLabel.textHeight(width));
            tMobileButton.top(0, descriptionLabel.bottomEdge + Units.s(28), width, Units.s(54));
            // A radius of half the 54 height gives the buttons rounded ends.
            tMobileButton.radius = Units.s(27);
            otherButton.top(0, tMobileButton.bottomEdge + Units.s(12), width, Units.s(54));
            otherButton.radius = Units.s(27);
        }
    }
    public class CarrierSelectionViewController : DMViewController, AETableViewDataSource,
        AETableViewDelegate
    {
        public static double preferredHeight => Math.Min(Screen.height * 0.65, Units.s(560));
        /// <summary>
        /// The order matters: the fallback in defaultCarrierMatch takes the first contained name,
        /// and with no match it falls back to the first entry.
        /// </summary>
        public static readonly IReadOnlyList<string> carriers = new[]
        {
            // T-Mobile network carriers
            "T-Mobile", "Google Fi", "Mint Mobile", "Metro by T-Mobile", "Boost Mobile",
            "Consumer Cellular", "Ultra Mobile", "Simple Mobile", "US Mobile", "Tello",
            "Ting Mobile", "Lycamobile", "TextNow", "Red Pocket", "Walmart Family Mobile",
            "Good2Go Mobile", "GoTalk Wireless", "Reach Mobile", "Kroger Wireless",
            "Gen Mobile", "Optimum Mobile", "FreeUP Mobile", "Assurance Wireless",
            "Q Link Wireless", "Connect by T-Mobile"
        };
        private readonly Action<string> onSelected;
        private readonly Action onDismissed;
        private bool didSelect;
        /// <summary>
        /// Rows index into this filtered copy, not into carriers, so it must be replaced before
        /// every reloadData.
        /// </summary>
        private List<string> filteredCarriers = carriers.ToList();
        private readonly string defaultCarrierName;

        public CarrierSelectionViewController(string carrierName,
            Action<string> onSelected, Action onDismissed = null)
        {
            this.onSelected = onSelected;
            this.onDismissed = onDismissed;
            defaultCarrierName = carrierName;
        }

        /// <summary>
        /// Matching is case-insensitive. If the name holds a parenthesised part, that trimmed text
        /// must equal a list entry exactly; for "abc (xyz)" that is "xyz". Otherwise it returns the
        /// first entry whose name appears anywhere inside the given name, or else the first entry.
        /// Because the list is not empty, the result is never null.
        /// </summary>
        private string defaultCarrierMatch()
        {
            var name = defaultCarrierName.ToLowerInvariant();
            // Only the first '(' and the first ')' are used; if ')' comes before '(', the
            // parenthesised step is skipped.
            int open = name.IndexOf('('), close = name.IndexOf(')');
            if (open >= 0 && close > open)
            {
                var mvno = name.Substring(open + 1, close - open - 1).Trim();
                var exact = carriers.FirstOrDefault(
                    carrier => carrier.ToLowerInvariant() == mvno);
                if (exact != null) return exact;
            }
            return carriers.FirstOrDefault(carrier => name.Contains(carrier
                .ToLowerInvariant())) ?? carriers.FirstOrDefault();
        }

        public override void presentationControllerDidDismiss()
        {
            if (didSelect == false) onDismissed?.Invoke();
        }

        /// <summary>
        /// A blank or whitespace-only query restores the full list. Any other query keeps entries
        /// that contain it, ignoring case, so "mobile" keeps every name with that word. An empty
        /// result hides the table and shows emptyLabel in its place.
        /// </summary>
        private void searchTextChanged(string searchText)
        {
            var query = searchText.Trim().ToLowerInvariant();
            filteredCarriers = query.Length == 0
                ? carriers.ToList()
                : carriers.Where(carrier => carrier.ToLowerInvariant().Contains(query)).ToList();
            carrierTable.reloadData();
            var hasResults = filteredCarriers.Count > 0;
            emptyLabel.isHidden = hasResults;
            carrierTable.isHidden = !hasResults;
        }

        private readonly Label titleLabel = new Label() { numberOfLines = 0 };
        private readonly Label descriptionLabel = new Label() { numberOfLines = 0 };
        private readonly SearchBar searchBar = new SearchBar();
        private readonly AETableView carrierTable = new AETableView(AETableView.Style.plain);
        private readonly Label emptyLabel = new Label() { numberOfLines = 0 };
        public override void setupSubviews()
        {
            base.setupSubviews();
            titleLabel.text = "Select Your Carrier".localized;
            view.addSubview(titleLabel);
            descriptionLabel.text = "Several carriers use T-Mobile's network. Please select yours.".localized;
            view.addSubview(descriptionLabel);
            searchBar.placeholder = "Search carriers".localized;
            searchBar.textField.autocorrection = false;
            searchBar.onTextChange = searchTextChanged;
            // Pressing search only dismisses the keyboard, since filtering already happens on
            // every text change.
            searchBar.onSearch = () => searchBar.resignFirstResponder();
            SearchBarMitra.applyCapsuleField(searchBar);
            view.addSubview(searchBar);
            carrierTable.dataSource = this;
            carrierTable.@delegate = this;
            carrierTable.separatorInsetLeft = Units.s(16);
            carrierTable.Background = null;
            view.addSubview(carrierTable);
            emptyLabel.text = "No carriers found".localized;
            emptyLabel.isHidden = true;
            view.addSubview(emptyLabel);
            // Deferred to a later turn of the main queue, after setupSubviews returns, before the
            // table is scrolled to the preselected carrier.
            DispatchQueue.main.async(() =>
            {
                var defaultCarrier = defaultCarrierMatch();
                if (defaultCarrier != null)
                {
                    var defaultIndex = filteredCarriers.IndexOf(defaultCarrier);
                    // Index 0 is already visible at the top and -1 means not found, so only a
                    // positive index scrolls, placing that row in the middle.
                    if (defaultIndex > 0) carrierTable.scrollToRow(new IndexPath(0, defaultIndex),
                        AETableView.ScrollPosition.middle, animated: false);
                }
            });
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            view.backgroundColor = Theme.backMain;
            SearchBarMitra.applyCapsuleField(searchBar);
            carrierTable.separatorColor = Theme.separator;
            carrierTable.selectionColor = ColorMitra.mitraAccent.alpha(0.24);
            // Reloading makes each cell run cell() again and pick up the current theme.
            carrierTable.reloadData();
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            var width = view.width - Units.s(48);
            titleLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textBold, Alignment.center);
            descriptionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
            emptyLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
            titleLabel.top(0, safeAreaInsets.top + Units.s(18), width, titleLabel.textHeight(width));
            descriptionLabel.top(0, titleLabel.bottomEdge + Units.s(12), width, descriptionLabel.textHeight(width));
            // The search bar is a scaled 16 wider than the labels but never wider than a scaled
            // 420.
            searchBar.top(0, descriptionLabel.bottomEdge + Units.s(8),
                Math.Min(width + Units.s(16), Units.s(420)), Units.s(44));
            // The table spans the full view width and fills everything below the search bar. The
            // bottom inset keeps the last rows clear of the safe area.
            carrierTable.topLeft(0, searchBar.bottomEdge + Units.s(4), view.width,
                view.height - searchBar.bottomEdge - Units.s(4));
            carrierTable.contentInsetBottom = safeAreaInsets.bottom + Units.s(24);
            emptyLabel.top(0, searchBar.bottomEdge + Units.s(4) + Units.s(32), width, Units.s(40));
        }

        public int numberOfRows(AETableView tableView, int section) => filteredCarriers.Count;

        public Microsoft.UI.Xaml.UIElement cell(AETableView tableView, IndexPath indexPath)
        {
            // Cells are reused under the "carrier" identifier, and the factory builds a new one
            // only when none is free. Text and pen are set on every call, so a reused cell never
            // keeps an old row's name.
            var cell = tableView.dequeue<AETableViewCell>("carrier",
                () => new AETableViewCell(AETableViewCell.Style.@default));
            cell.textLabel.text = filteredCarriers[indexPath.row];
            cell.textLabel.pen = new Pen(FontDaltalia.medium(13 * Units.S), Theme.textBold,
                Alignment.left);
            return cell;
        }

        public double heightForRow(AETableView tableView, IndexPath indexPath) => Units.s(48);

        /// <summary>
        /// The row is mapped through filteredCarriers, so the chosen name matches what the search
        /// showed. Cancel leaves the sheet open for another pick. Confirm sets didSelect first, so
        /// onDismissed is not also called, and hands the name to onSelected through dismiss.
        /// </summary>
        public void didSelectRow(AETableView tableView, IndexPath indexPath)
        {
            searchBar.resignFirstResponder();
            var selected = filteredCarriers[indexPath.row];
            new Alert(selected, "Confirm %@ as your carrier?".localized.format(selected))
                .addAction("Cancel".localized, Alert.ActionStyle.cancel)
                .addAction("Confirm".localized, Alert.ActionStyle.@default, () =>
                {
                    didSelect = true;
                    dismiss(true, () => onSelected(selected));
                })
                .present(this);
        }
    }
    public class CarrierNoteViewController : DMViewController
    {
        public static double preferredHeight => Math.Min(Screen.height * 0.46, Units.s(390));
        private readonly Action onNext;
        private readonly Action onCancel;
        private bool didAct;
        /// <summary>
        /// The message is placed in descriptionLabel here, before setupSubviews adds the label to
        /// the view.
        /// </summary>
        public CarrierNoteViewController(string message, Action onNext, Action onCancel)
        {
            this.onNext = onNext;
            this.onCancel = onCancel;
            descriptionLabel.text = message;
        }

        public override void presentationControllerDidDismiss()
        {
            // onCancel is called without a null check, so callers must always supply it.
            // Dismissing the sheet without tapping either button counts as cancelling.
            if (didAct == false) onCancel();
        }

        private void applyNextButtonStyle()
        {
            nextButton.title = "Next".localized;
            nextButton.fillColor = Theme.backControl;
            nextButton.pen = new Pen(FontDaltalia.medium(17 * Units.S),
                Theme.textTitle, Alignment.center);
        }

        private readonly Label titleLabel = new Label() { numberOfLines = 0 };
        private readonly ImageView iconView = new ImageView() { contentMode = ImageView.ContentMode.center };
        private readonly Label descriptionLabel = new Label() { numberOfLines = 0 };
        private readonly AEButton nextButton = AEButtonMitra.mitraGlass();
        private readonly AEButton nevermindButton = AEButtonMitra.mitraSystem();
        public override void setupSubviews()
        {
            base.setupSubviews();
            titleLabel.text = "Note".localized;
            view.addSubview(titleLabel);
            iconView.image = ImageDaltalia.daltalia("exclamationmark.triangle.fill");
            view.addSubview(iconView);
            view.addSubview(descriptionLabel);
            applyNextButtonStyle();
            nextButton.addAction(() => { didAct = true; dismiss(true, onNext); });
            view.addSubview(nextButton);
            // Nevermind reports through onCancel, the same callback used when the sheet is
            // dismissed without a choice.
            nevermindButton.addAction(() => { didAct = true; dismiss(true, onCancel); });
            view.addSubview(nevermindButton);
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            view.backgroundColor = Theme.backMain;
            iconView.tintColor = ColorMitra.mitraSwipeDelete;
            applyNextButtonStyle();
            nevermindButton.title = "Nevermind".localized;
            nevermindButton.pen = new Pen(FontDaltalia.regular(14 * Units.S),
                Theme.textSubtle, Alignment.center);
        }

        /// <summary>
        /// Lays out from the bottom: Nevermind sits a scaled 8 above the bottom safe-area inset,
        /// and Next sits 4 above Nevermind. The 40-point icon, a 16 gap and the description are
        /// then centred as one block between the title and Next. In scaled units, a title bottom of
        /// 60, a Next top of 300 and a description height of 100 give a block of 156, so the icon
        /// goes at 60 + (240 − 156) / 2 = 102.
        /// </summary>
        public override void layoutSubviews()
        {
            base.layoutSubviews();
            var width = view.width - Units.s(48);
            titleLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textBold, Alignment.center);
            descriptionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle, Alignment.center);
            titleLabel.top(0, Units.s(18), width, titleLabel.textHeight(width));
            nevermindButton.bottom(0, -(safeAreaInsets.bottom + Units.s(8)), width, Units.s(32));
            nextButton.top(0, nevermindButton.topEdge - Units.s(54) - Units.s(4), width, Units.s(54));
            nextButton.radius = Units.s(27);
            var descriptionHeight = descriptionLabel.textHeight(width);
            var contentHeight = Units.s(40) + Units.s(16) + descriptionHeight;
            iconView.top(0, titleLabel.bottomEdge + (nextButton.topEdge - titleLabel.bottomEdge - contentHeight) / 2, Units.s(40), Units.s(40));
            descriptionLabel.top(0, iconView.bottomEdge + Units.s(16), width, descriptionHeight);
        }
    }
}

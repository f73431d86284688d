/*
 * Holds a fixed set of explainer cards and a pager that shows them one at a time. The controller
 * builds one InfoCardView per card inside a strip and moves the strip by whole view widths, so
 * only the current card is visible. The button and the horizontal wheel both go through go, which
 * clamps the page, updates the dots and the button title, then animates a relayout. layoutSubviews
 * turns the logical page into a physical slot, so in right-to-left layouts the cards run from
 * right to left.
 */
using System.Collections.Generic;
using System.Linq;
using Acheron;

namespace IxvoTia {
    // The three explainers for the connector screens, each shown as an info card.
    public record InfoCard(string image, string title, string message);

    internal static class ConnectorInfoCards {
        /// <summary>
        /// Because this is an expression-bodied property, each read builds a new array of three
        /// cards.
        /// </summary>
        public static InfoCard[] cards => new[] {
            new InfoCard("ConnectorInfoChat", "How Mitra Uses Connectors in Chat".localized, "In chat, Mitra uses your connected accounts to serve you. Each connector’s permissions decide whether it acts on its own or asks you first.".localized),
            new InfoCard("ConnectorInfoCalls", "How Mitra Uses Connectors on Calls".localized, "On calls, connectors decide what Mitra can read or send, not what it tells callers. By default, Mitra shares only public info and what came up on its past calls with that person. To share anything from your connectors, tell Mitra exactly what callers can know.".localized),
            new InfoCard("ConnectorInfoPermissions", "How Connector Permissions Work".localized, "Each connector’s permissions set the default limits on what Mitra can access. For more granular control, choose Always and simply tell Mitra what you’d like.".localized),
        };
    }

    /// <summary>
    /// The info cards as a pager: every card laid out side by side in a strip that slides a full card width per page, turned by
    /// the button or a horizontal wheel.
    /// </summary>
    public class InfoCardsViewController : DMViewController {
        readonly InfoCard[] cards;
        readonly AEView pagingStrip = new AEView();
        readonly PageControl pageControl = new PageControl();
        readonly AEButton nextButton = AEButtonMitra.mitraGlass(Theme.glassStyle);
        readonly List<InfoCardView> cardViews = new List<InfoCardView>();
        int page = 0; // the logical page; layout maps it to the physical position so RTL flips
        double swipe = 0; // the horizontal wheel delta accumulated so far

        public InfoCardsViewController(InfoCard[] cards) {
            this.cards = cards;
            // The preferred size is fixed at construction: the scaled 420 width, and the height
            // preferredHeight gives for that width.
            preferredContentSize = new Windows.Foundation.Size(sheetWidth, preferredHeight(sheetWidth));
        }

        static double sheetWidth => Units.s(420);

        /// <summary>
        /// Adds the shared card height to the fixed spacing below and around it: 24 top, 20 for the
        /// dots, 16 gap, 52 for the button and 24 at the bottom.
        /// </summary>
        double preferredHeight(double width) => InfoCardView.height(width, cards.Select(card => card.message)) + Units.s(24) + Units.s(20) + Units.s(16) + Units.s(52) + Units.s(24);

        void go(int next) {
            // Clamping keeps the page inside the card range. With three cards, go(5) lands on page
            // 2 and go(-1) lands on page 0.
            page = System.Math.Clamp(next, 0, cards.Length - 1);
            pageControl.currentPage = page;
            applyNextTitle();
            // The relayout runs inside the animation, so the strip slides to its new offset
            // instead of jumping there.
            ViewAnimation.animate(0.3, () => {
                view.setNeedsLayout();
                view.layoutIfNeeded();
            });
        }

        void applyNextTitle() {
            // On the last page the title reads Done, and the button's action then dismisses
            // instead of advancing.
            nextButton.title = page == cards.Length - 1 ? "Done".localized : "Next".localized;
            nextButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), color: Theme.textTitle, alignment: Alignment.center);
        }

        // A page turns once the horizontal wheel adds up to 120, one notch of a click wheel.
        void onWheel(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e) {
            // Vertical wheel events are ignored, so scrolling up or down never turns a page.
            if (!e.GetCurrentPoint(view).Properties.IsHorizontalMouseWheel) return;
            // The delta is negated in right-to-left layouts because the physical slots are
            // mirrored there, so the same wheel motion keeps moving the strip the same way on
            // screen.
            swipe += e.GetCurrentPoint(view).Properties.MouseWheelDelta * (Screen.layoutIsRTL ? -1 : 1);
            // Deltas are banked until they reach 120 in either direction. For example, three
            // events of 40 add up to 120 and turn one page forward.
            if (System.Math.Abs(swipe) < 120) return;
            int next = page + (swipe > 0 ? 1 : -1);
            // The bank is emptied even when the next page would be out of range, so pushing past
            // the first or last card does not store up a turn.
            swipe = 0;
            if (next >= 0 && next < cards.Length) go(next);
        }

        public override void setupSubviews() {
            base.setupSubviews();

            view.addSubview(pagingStrip);
            foreach (var card in cards) {
                var cardView = new InfoCardView(card);
                cardViews.Add(cardView);
                pagingStrip.addSubview(cardView);
            }
            // The horizontal wheel turns the pages one by one.
            view.AddHandler(Microsoft.UI.Xaml.UIElement.PointerWheelChangedEvent, new Microsoft.UI.Xaml.Input.PointerEventHandler(onWheel), true);

            pageControl.numberOfPages = cards.Length;
            pageControl.currentPage = 0;
            // With a single card the dots are hidden.
            pageControl.hidesForSinglePage = true;
            view.addSubview(pageControl);

            // The button advances until the last page and dismisses the controller on it.
            nextButton.addAction(() => {
                if (page < cards.Length - 1) go(page + 1);
                else dismiss(true);
            });
            view.addSubview(nextButton);
        }

        public override void colorSubviews() {
            base.colorSubviews();
            view.backgroundColor = Theme.backMain;
            // Each card view is recolored here, since the controller owns them.
            foreach (var card in cardViews) card.colorSubviews();
            pageControl.currentPageIndicatorTintColor = ColorMitra.mitraAccent;
            pageControl.pageIndicatorTintColor = Theme.textSubtle.alpha(.35);
            // The title is reapplied so the button's pen picks up the current Theme.textTitle.
            applyNextTitle();
        }

        public override void layoutSubviews() {
            base.layoutSubviews();
            var cardHeight = InfoCardView.height(view.width, cards.Select(card => card.message));
            // In right-to-left layouts the logical page is mirrored. With three cards, page 0 maps
            // to physical slot 2, so the strip sits at x = -2 widths, and card 0 also sits in slot
            // 2 at x = 2 widths, so card 0 is the one on screen.
            int physical = Screen.layoutIsRTL ? cards.Length - 1 - page : page;
            ViewAnimation.animate(0.25, () => {
                // The strip is as wide as all the cards together and is shifted left by one view
                // width per physical slot.
                pagingStrip.topLeft(-view.width * physical, Units.s(24), view.width * cards.Length, cardHeight);
                for (int i = 0; i < cardViews.Count; i++) {
                    int slot = Screen.layoutIsRTL ? cards.Length - 1 - i : i;
                    cardViews[i].topLeft(view.width * slot, 0, view.width, cardHeight);
                }
            });
            // The dots sit 8 below the cards, and the button sits 16 below the dots. The button is
            // 48 narrower than the view, but never wider than 320.
            pageControl.top(0, Units.s(24) + cardHeight + Units.s(8), view.width, Units.s(20));
            nextButton.top(0, Units.s(24) + cardHeight + Units.s(8) + Units.s(20) + Units.s(16), System.Math.Min(view.width - Units.s(48), Units.s(320)), Units.s(52));
        }
    }
}

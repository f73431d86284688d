/*
 * Runs a paged setup wizard with one SetupStepView per step from SetupStepMitra.get_steps(). The
 * views sit side by side on a strip as wide as all the pages, which shifts to show shownPage and
 * is mirrored for right-to-left layouts. Pages change through a horizontal mouse wheel or through
 * advanceStep via showStep. goToPage sets shownPage at once, but controller.currentStepIndex only
 * changes after the slide animation, in activatePage, or straight away when there is no animation.
 * openSettings sets a flag; when the app is next active, the current step's skip button is shown
 * and pulsed. Advancing past the last step dismisses the wizard and calls onFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Hosting;
using Acheron;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI.Popups;
using Microsoft.UI.Text;

namespace IxvoTia
{
    public class SetupWizardController
    {
        public SetupWizardViewController? vc;
        public int currentStepIndex = 0;
        private bool didOpenSettings = false;

        /// <summary>
        /// The index must stay below the step count; the step list is fetched again on every read.
        /// </summary>
        public SetupStep currentStep => SetupStepMitra.get_steps()[currentStepIndex];
        
        public void onAppDidBecomeActive()
        {
            // Only the first activation after openSettings counts; later activations do nothing.
            if (!didOpenSettings) return;
            didOpenSettings = false;
            // vc is set in SetupWizardViewController.setupSubviews, so this must not run before
            // that.
            vc!.highlightNextButton();
        }
        
        public void openSettings()
        {
            didOpenSettings = true;
            ApplicationDaltalia.openAppSettings(AppSettingsTarget.app);
        }
        
        public void advanceStep()
        {
            // Clearing the flag stops a later return from settings from highlighting the button on
            // a step that has already been left.
            didOpenSettings = false;
            var nextIndex = currentStepIndex + 1;
            // On the last step, the wizard dismisses with onFinished as the completion.
            if (nextIndex < SetupStepMitra.get_steps().Count) vc!.showStep(nextIndex, animated: true);
            else vc!.dismiss(true, vc.onFinished);
        }
    }

    public class SetupWizardViewController : DMViewController
    {
        public readonly SetupWizardController controller = new();
        private readonly AEView pagingStrip = new();
        private readonly PageControl pageControl = new();
        private readonly List<SetupStepView> stepViews = new();
        /// <summary>
        /// The count is read once at construction; each stepViews index is also checked against its
        /// own count.
        /// </summary>
        private readonly int totalPages = SetupStepMitra.get_steps().Count;
        /// <summary>
        /// Swiping starts off when there is only one step; highlightNextButton enables it later.
        /// </summary>
        private bool isScrollEnabled = SetupStepMitra.get_steps().Count > 1;
        public Action? onFinished;
        /// <summary>
        /// shownPage is the page being laid out, which can run ahead of controller.currentStepIndex
        /// while a slide animates.
        /// </summary>
        private int shownPage = 0;
        /// <summary>
        /// Wheel delta gathered since the last page change.
        /// </summary>
        private double swipe = 0;

        /// <summary>
        /// 54% of the screen height, capped at s(470).
        /// </summary>
        public static double preferredHeight => Math.Min(Screen.height * 0.54, Units.s(470));

        private void activatePage(int page)
        {
            // Indexes out of range and the page already active are ignored.
            if (page < 0 || page >= totalPages || page == controller.currentStepIndex) return;
            var previousStepIndex = controller.currentStepIndex;
            controller.currentStepIndex = page;
            pageControl.currentPage = page;
            if (previousStepIndex < stepViews.Count) stepViews[previousStepIndex].videoCard?.pausePlayback();
            if (page < stepViews.Count)
            {
                stepViews[page].prepareVideo();
                stepViews[page].videoCard?.resumePlayback();
            }
            preloadAdjacentPage(page);
        }

        public void goToPage(int page, bool animated)
        {
            var previousStepIndex = controller.currentStepIndex;
            // The old page's video pauses as the slide begins, not when it ends.
            if (previousStepIndex < stepViews.Count) stepViews[previousStepIndex].videoCard?.pausePlayback();
            if (page < stepViews.Count) stepViews[page].prepareVideo();
            
            this.shownPage = page;
            pageControl.currentPage = page;

            if (animated)
            {
                // The layout change is animated, and the active step only switches in the
                // completion.
                ViewAnimation.animate(0.3, () =>
                {
                    view.setNeedsLayout();
                    view.layoutIfNeeded();
                }, () => activatePage(page));
            }
            else
            {
                view.setNeedsLayout();
                // This path skips activatePage, so it updates the index directly without its range
                // or same-page checks.
                controller.currentStepIndex = page;
                if (page < stepViews.Count) stepViews[page].videoCard?.resumePlayback();
                preloadAdjacentPage(page);
            }
        }

        // First, prepare and play the video for the current page and the next page. Then, when the next page comes into view, preload the subsequent page.
        // This way, we offset the preparation cost until the user can no longer see any single video being prepared or played.
        private void preloadAdjacentPage(int page)
        {
            // From page 0 this prepares pages 1 and 2, and indexes past the last view are skipped.
            foreach (var index in new[] {page + 1, page + 2}.Where(index => index < stepViews.Count)) stepViews[index].prepareVideo();
        }
        
        private void onWheel(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (!isScrollEnabled) return;
            // Vertical wheel movement is ignored.
            if (!e.GetCurrentPoint(view).Properties.IsHorizontalMouseWheel) return;
            // The sign flips in right-to-left layouts so that the gesture follows the mirrored
            // page order.
            swipe += e.GetCurrentPoint(view).Properties.MouseWheelDelta * (Screen.layoutIsRTL ? -1 : 1);
            // A page change needs a total of 120, one standard wheel notch; for example, three
            // deltas of 40 add up to one page.
            if (Math.Abs(swipe) < 120) return;
            var newPageIndex = Math.Clamp(shownPage + (swipe > 0 ? 1 : -1), 0, totalPages - 1);
            swipe = 0;
            // At the first or last page the clamp keeps the index, so the reset delta is dropped
            // without any move.
            if (newPageIndex != shownPage) goToPage(page: newPageIndex, animated: true);
        }

        public void showStep(int index, bool animated) => goToPage(index, animated);

        public void highlightNextButton()
        {
            if (controller.currentStepIndex >= stepViews.Count) return;
            var view = stepViews[controller.currentStepIndex];
            view.isPromotedToNext = true;
            // Every step view is assumed to have a skip button.
            var button = view.skipButton!;
            button.isHidden = false;
            // Swiping is turned on here, but only when there is more than one page.
            isScrollEnabled = totalPages > 1;
            view.colorSubviews();
            var visual = ElementCompositionPreview.GetElementVisual(button);
            // Centres the pivot so the button scales from its middle.
            visual.CenterPoint = new System.Numerics.Vector3((float)button.width / 2f, (float)button.height / 2f, 0f);
            var scale = visual.Compositor.CreateVector3KeyFrameAnimation();
            scale.InsertKeyFrame(0f, System.Numerics.Vector3.One);
            // The button grows to 1.08× at 62% of the 0.4 s run, about 0.25 s, and then returns to
            // normal size.
            scale.InsertKeyFrame(0.62f, new System.Numerics.Vector3(1.08f, 1.08f, 1f));
            scale.InsertKeyFrame(1f, System.Numerics.Vector3.One);
            scale.Duration = TimeSpan.FromSeconds(0.4);
            visual.StartAnimation("Scale", scale);
        }

        public override void setupSubviews()
        {
            base.setupSubviews();
            controller.vc = this;
            view.addSubview(pagingStrip);
            // Passing true delivers wheel events even when child views have already handled them.
            view.AddHandler(Microsoft.UI.Xaml.UIElement.PointerWheelChangedEvent, new Microsoft.UI.Xaml.Input.PointerEventHandler(onWheel), true);
            foreach (var step in SetupStepMitra.get_steps())
            {
                var stepView = new SetupStepView(step, controller);
                // Each step's own page control is hidden, and a single shared one is shown.
                stepView.pageControl.isHidden = true;
                stepViews.Add(stepView);
                pagingStrip.addSubview(stepView);
            }
            pageControl.numberOfPages = totalPages;
            pageControl.currentPage = 0;
            pageControl.hidesForSinglePage = true;
            view.addSubview(pageControl);
            // The first two pages are prepared up front, and activatePage prepares pages further
            // ahead as the user moves.
            stepViews.FirstOrDefault()?.prepareVideo();
            if (stepViews.Count > 1) stepViews[1].prepareVideo();
            // The subscription lives as long as scope.
            NotificationCenter.publisher(ApplicationLifecycle.didBecomeActive).sink(scope, _ => controller.onAppDidBecomeActive());
        }

        public override void colorSubviews()
        {
            base.colorSubviews();
            view.backgroundColor = Theme.backMain;
            foreach (var stepView in stepViews) stepView.colorSubviews();
            pageControl.currentPageIndicatorTintColor = ColorMitra.mitraAccent;
            pageControl.pageIndicatorTintColor = Theme.textSubtle.alpha(0.35);
        }

        public override void layoutSubviews()
        {
            base.layoutSubviews();
            var stripHeight = preferredHeight - Units.s(16) - Units.s(12);
            // In right-to-left layouts the slot is mirrored; with 3 pages, shownPage 0 sits in
            // slot 2.
            var pageAtOffsetZero = Screen.layoutIsRTL ? totalPages - 1 - shownPage : shownPage;
            ViewAnimation.animate(0.25, () =>
            {
                // The strip moves left one view width per slot; with a width of 400 and slot 2, x
                // = -800.
                pagingStrip.topLeft(-view.width * pageAtOffsetZero, Units.s(16), view.width * totalPages, stripHeight);
                for (var i = 0; i < stepViews.Count; i++)
                {
                    // Step i takes the mirrored slot, so in right-to-left layouts step 0 is
                    // rightmost.
                    var pageIndex = Screen.layoutIsRTL ? totalPages - 1 - i : i;
                    stepViews[i].topLeft(view.width * pageIndex, 0, view.width, stripHeight);
                }
            });
            // The 20-unit page control ends 2 units above the bottom of the strip.
            pageControl.top(0, Units.s(16) + stripHeight - Units.s(2) - Units.s(20), view.width, Units.s(20));
        }

        public override void presentationControllerDidDismiss()
        {
            // A user-initiated dismissal also reports the wizard as finished.
            onFinished?.Invoke();
        }

        public override void viewDidAppear(bool animated)
        {
            base.viewDidAppear(animated);
            if (controller.currentStepIndex < stepViews.Count) stepViews[controller.currentStepIndex].videoCard?.resumePlayback();
        }

        public override void teardown()
        {
            base.teardown();
            // The players of all step videos are released.
            foreach (var stepView in stepViews) stepView.videoCard?.teardown();
        }
    }
}

/*
 * Builds a sheet that asks for a call from another phone and shows how the forwarding test is
 * going. The sheet and its CallAnsweringTestController point at each other: the sheet starts and
 * stops the controller as it appears and disappears, and the controller calls load() whenever its
 * status changes. load() turns the current status into the status text, the spinner state and
 * whether the checkmark shows. Layout stacks the title and description from the top, pins the
 * button to the bottom and centres the spinner and status block in the gap between.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Acheron;
using static Acheron.Units;

namespace IxvoTia;

/// The sheet that checks whether call forwarding was switched on correctly, by asking for a
/// call from another phone and waiting for it to reach Daltalia.
public class CallAnsweringTestViewController: DMViewController {
    /// How much of the sheet this wants: two thirds of the screen, capped at 440.
    public static double preferredHeight => Math.Min(Screen.height * 0.66, s(440));

    public readonly CallAnsweringTestController controller = new CallAnsweringTestController();

    readonly Label titleLabel = new Label { numberOfLines = 0 };
    readonly Label descriptionLabel = new Label { numberOfLines = 0 };
    readonly SpinnerView spinner = new SpinnerView(SpinnerView.Size.large);
    readonly ImageView iconView = new ImageView { contentMode = ImageView.ContentMode.scaleAspectFit };
    readonly Label statusLabel = new Label { numberOfLines = 0 };
    readonly AEButton doneButton = AEButtonMitra.mitraGlass(DaltaliaGlassStyle.regular);

    public void load() {
        statusLabel.text = controller.status switch {
            CallAnsweringTestController.Status.waiting => "Waiting for a call…".localized,
            CallAnsweringTestController.Status.answered => "It works. Daltalia answered your call.".localized,
            _ => "No call has reached Daltalia yet. If your phone rang and Daltalia didn't pick up, your carrier didn't turn on forwarding. Some carriers need it added to your plan, so check with yours.".localized,
        };
        // The spinner stops only on success; the checkmark then shows in the same frame, so the
        // two don't appear together.
        if (controller.status == CallAnsweringTestController.Status.answered)
            spinner.stopAnimating();
        else
            spinner.startAnimating();
        iconView.isHidden = controller.status != CallAnsweringTestController.Status.answered;
        view.setNeedsLayout();
    }

    void applyDoneStyle() {
        doneButton.title = "Done".localized;
        doneButton.fillColor = Theme.backControl;
        doneButton.pen = new Pen(FontDaltalia.medium(17 * Units.S), Theme.textTitle);
    }

    public override void setupSubviews() {
        base.setupSubviews();
        // Must be set before the controller starts, or its status changes would not reach this
        // sheet.
        controller.vc = this;

        titleLabel.text = "Test Call Answering".localized;
        view.addSubview(titleLabel);

        descriptionLabel.text = "Call your number from another phone and let it ring without answering. Daltalia should pick up.".localized;
        view.addSubview(descriptionLabel);

        view.addSubview(spinner);

        iconView.image = ImageDaltalia.daltalia("checkmark.circle.fill");
        view.addSubview(iconView);

        view.addSubview(statusLabel);

        applyDoneStyle();
        doneButton.addAction(() => dismiss());
        view.addSubview(doneButton);

        load();
    }

    public override void colorSubviews() {
        base.colorSubviews();
        view.backgroundColor = Theme.backMain;
        spinner.color = ColorMitra.mitraAccentText;
        iconView.tintColor = ColorMitra.mitraSwipeArchive;
        // The button's fill and text colours are read from Theme when applyDoneStyle runs, so it
        // is run again here to pick up a changed theme.
        applyDoneStyle();
        view.setNeedsLayout();
    }

    public override void layoutSubviews() {
        base.layoutSubviews();
        // Pens are rebuilt on each layout so theme colours set through colorSubviews apply before
        // textHeight measures the labels.
        titleLabel.pen = new Pen(FontDaltalia.medium(24 * Units.S), Theme.textBold);
        descriptionLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textSubtle);
        statusLabel.pen = new Pen(FontDaltalia.medium(16 * Units.S), Theme.textBold);

        var width = view.width - s(48);
        titleLabel.top(0, s(18), width, titleLabel.textHeight(width));
        descriptionLabel.top(0, titleLabel.bottomEdge + s(12), width, descriptionLabel.textHeight(width));
        doneButton.bottom(0, -(safeAreaInsets.bottom + s(16)), width, s(54));
        // Half the 54-point height, which gives the button fully rounded ends.
        doneButton.radius = s(27);

        var statusHeight = statusLabel.textHeight(width);
        // Centres the block of spinner, 16-point gap and status label between the description and
        // the button. With a description bottom of 200, a button top of 600 and a status height of
        // 48, this gives (200 + 600 − 36 − 16 − 48) / 2 = 350, so the block spans 350 to 450 and
        // leaves 150 points above and below.
        var middle = (descriptionLabel.bottomEdge + doneButton.topEdge - s(36) - s(16) - statusHeight) / 2;
        spinner.top(0, middle, s(36), s(36));
        iconView.top(0, spinner.topEdge, s(36), s(36));
        statusLabel.top(0, spinner.bottomEdge + s(16), width, statusHeight);
    }

    public override void viewDidAppear(bool animated) {
        base.viewDidAppear(animated);
        // start() builds a fresh subscription scope and resets the window each time, so a sheet
        // that reappears begins a new test.
        controller.start();
    }

    public override void viewDidDisappear(bool animated) {
        base.viewDidDisappear(animated);
        controller.stop();
    }

    public override void teardown() {
        base.teardown();
        controller.stop();
    }
}

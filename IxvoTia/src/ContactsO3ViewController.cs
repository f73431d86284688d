/*
 * Shows the contacts step either as a spinner while the account is finalized or as an error card,
 * and configureForFinalizing and configureForError switch between the two. currentError records
 * which state is active. viewDidLoad falls back to finalizing only when no error was set before
 * the view loaded. displayHeight grows to 144 while imageView is visible, which happens only in
 * the error state.
 */
namespace IxvoTia;

using Acheron;
using Microsoft.UI.Xaml;

// MARK: - View

public class ContactsO3ViewController : O3ViewController {
    readonly SpinnerView activityIndicator = new SpinnerView(SpinnerView.Size.large);
    public DaltaliaAPI.CreateAgentError? currentError { get; private set; }

    public ContactsO3ViewController() : base(Mode.contacts) {}

    public void configureForFinalizing() {
        // Clearing the error here means a later viewDidLoad applies the finalizing state again.
        currentError = null;
        setCardItems([]);
        instructionLabel.text = "Finalizing your\naccount".localized;
        noteLabel.text = "";
        displayView.isHidden = true;
        doButton.isHidden = true;
        skipButton.isHidden = true;
        imageView.isHidden = true;
        activityIndicator.startAnimating();
        activityIndicator.isHidden = false;
    }

    public void configureForError(DaltaliaAPI.CreateAgentError error) {
        currentError = error;
        setCardItems([]);
        activityIndicator.stopAnimating();
        activityIndicator.isHidden = true;
        instructionLabel.text = error.title;
        noteLabel.text = error.message;
        imageView.image = error.icon?.withRenderingMode(true);
        imageView.isHidden = false;
        displayView.isHidden = false;
        // A non-retryable error hides Try Again and leaves only Go Back.
        doButton.isHidden = !error.isRetryable;
        setDoButtonTitle("Try Again".localized);
        skipButton.isHidden = false;
        skipButton.title = "Go Back".localized;
    }

    public override void colorSubviews() {
        base.colorSubviews();
        activityIndicator.color = Theme.textTitle;
        imageView.tintColor = Theme.textTitle;
    }

    protected override double displayHeight =>
        imageView.isHidden ? base.displayHeight : 144.s();

    public override void viewDidLoad() {
        imageView.contentMode = ImageView.ContentMode.scaleAspectFit;
        displayView.contentView.addSubview(imageView);
        base.viewDidLoad();
        view.addSubview(activityIndicator);
        // configureForError may run before the view loads; this check keeps that error from being
        // replaced by the spinner.
        if (currentError == null) {
            configureForFinalizing();
        }
    }

    public override void viewDidLayoutSubviews() {
        base.viewDidLayoutSubviews();
        // The spinner sits at a fixed 350 from the top, outside the display card, because the card
        // is hidden while finalizing.
        activityIndicator.top(0, 350.s(), 50.s(), 50.s());
        imageView.center(0, 0, 64.s(), 64.s());
    }
}

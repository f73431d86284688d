/*
 * UI contract for call answering setup. Prompts, warnings and instructions report their results
 * through the callbacks passed in, not through return values. presentCarrierForwardingInstructions
 * can be called without onDismiss, which defaults to null.
 */
using Microsoft.UI.Xaml;
using System;

namespace IxvoTia;

public interface CallAnsweringUI
{
    void refreshSelection();
    void presentSetupWizard(Action onFinished);
    void presentCallAnsweringTest();
    void presentDialCodePrompt(ForwardingDialPrompt prompt, Action<bool> onContinue);
    void presentCarrierSelection(string carrierName, Action<string> onSelected);
    void presentCarrierForwardingInstructions(AnsweringMode mode, Action onDismiss = null);
    void presentAnswerAllWarning(Action onContinue);
    void presentCarrierNote(string message, Action onNext, Action onCancel);
    void presentGoogleFiVerification(Action onNext, Action onCancel);
    void showLoading(string message);
    void hideLoading(Action completion);
    void presentError(string title, string message);
}

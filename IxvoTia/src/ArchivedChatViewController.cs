/*
 * Shows an archived assistant's message history. The navigation bar title is a non-interactive
 * view of the assistant, and a chat table is fed by a live message subscription. The assistant
 * field must be set before setupSubviews runs, because setup reads its id and avatar. The title is
 * reloaded when the view appears and when an avatar-load notification carries this assistant's
 * avatar URL. Copy and collaboration taps are wired as table callbacks.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace IxvoTia;

using Acheron;
using Windows.Foundation;
using Windows.System;

/// <summary>
/// Wraps DaltaliaView for use as a navigation title. The chevron is hidden and touch is disabled on
/// both views, so the title cannot be tapped.
/// </summary>
internal class ArchivedAssistantTitleView : AEView
{
    private readonly DaltaliaView assistantView;

    public ArchivedAssistantTitleView()
    {
        assistantView = new DaltaliaView();

        this.isUserInteractionEnabled = false;
        assistantView.showsNameChevron = false;
        assistantView.isUserInteractionEnabled = false;
        this.addSubview(assistantView);
    }

    public double headerBottomOffset => assistantView.headerBottomOffset;

    public void load(Assistant assistant)
    {
        // An empty assistant name falls back to the localized default. That fallback is used only
        // as the accessibility name.
        var name = assistant.name.Length == 0 ? "Daltalia".localized : assistant.name;
        assistantView.load(assistant);
        assistantView.setNormalLayout(animated: false);
        AutomationProperties.SetName(this, name);
        setNeedsLayout();
    }

    public void colorSubviews()
    {
        assistantView.colorSubviews();
    }

    public override void layoutSubviews()
    {
        // Uses a fixed height of Units.s(90) and a vertical offset of -Units.s(2) instead of this
        // view's own height.
        assistantView.top(0, -Units.s(2), this.width, Units.s(90));
    }
}

public class ArchivedChatViewController :
    DMViewController,
    ChatTableViewDelegate
{
    public override bool showsFringeOnTabSwitch => true;

    public readonly ChatTableView chatTableView = new();
    /// <summary>
    /// Must be assigned before setupSubviews runs. The null! only silences the nullable warning and
    /// does not make a missing value safe.
    /// </summary>
    public Assistant assistant = null!;

    private readonly ArchivedAssistantTitleView assistantTitleView = new();

    public override void setupSubviews()
    {
        base.setupSubviews();

        title = null;
        assistantTitleView.load(assistant);
        navigationItem.titleView = assistantTitleView;

        chatTableView.audioPlaybackManager = Observers.audioPlayback;
        chatTableView.chatDelegate = this;
        chatTableView.alpha = 0;
        view.addSubview(chatTableView);

        chatTableView.onCopyMessage = message =>
        {
            // Copies the message's raw text, not a formatted form.
            Pasteboard.general.@string = message.raw.message;
        };

        chatTableView.onCollaborationTapped = collaboration =>
        {
            // The collaboration sheet is scoped to this assistant's id and can rest at medium or
            // large height.
            var navigationController = new AENavigationController(new CollaborationViewController(collaboration, assistant.id));
            navigationController.modalPresentationStyle = ModalPresentationStyle.pageSheet;
            navigationController.sheetDetents = [SheetDetent.medium, SheetDetent.large];
            present(navigationController, true);
        };

        // The reset runs before the subscription is attached, so messages delivered by the
        // subscription load into a table already reset for this assistant.
        chatTableView.reset(assistant.id);
        Observers.messages.subscribeTo(assistant.id).sink(scope, messages =>
        {
            chatTableView.load(messages);
        });

        NotificationCenter.publisher(AssistantAvatar.avatarDidLoad).sink(scope, notification =>
        {
            // The title reloads only when the notification's "url" equals this assistant's avatar.
            // If userInfo or the key is missing, the value is null, which matches only when avatar
            // is also null.
            if (notification.userInfo?.GetValueOrDefault("url") as string != assistant.avatar) return;
            assistantTitleView.load(assistant);
        });
    }

    public override void colorSubviews()
    {
        base.colorSubviews();
        assistantTitleView.colorSubviews();
    }

    public override void layoutSubviews()
    {
        // Resizes only when the size actually changed, so repeated layout passes do no redundant
        // work.
        if (chatTableView.width != view.width ||
            chatTableView.height != view.height)
        {
            chatTableView.resize(view.width, view.height);
        }
        
        // The top inset adds Units.s(10) below the safe area so the first message clears the title
        // view.
        chatTableView.contentInset = new EdgeInsets(safeAreaInsets.top + Units.s(10), 0, safeAreaInsets.bottom, 0);
    }

    public override void viewWillAppear(bool animated)
    {
        base.viewWillAppear(animated);

        // Reloads and reattaches the title on each appearance, so it reflects the assistant's
        // current data after returning from pushed or presented screens.
        assistantTitleView.load(assistant);
        navigationItem.titleView = assistantTitleView;
    }

    public void scrollViewDidScroll() => chatTableView.scrollViewDidScroll();
    /// <summary>
    /// Intentionally empty; the table needs no work when a scroll animation ends.
    /// </summary>
    public void scrollViewDidEndScrollingAnimation() { }
    public void scrollViewWillBeginDragging() => chatTableView.scrollViewWillBeginDragging();
}

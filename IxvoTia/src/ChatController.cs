/*
 * Coordinates the chat composer. It mirrors text and attachments across all of the view
 * controller's accessory views, turns dictation transcripts into input, and sends user messages
 * and card selections along an optimistic path. That path adds a pending message, reserves an
 * insert with Postman, and awaits the server insert through a TaskCompletionSource. It then either
 * posts the message or removes the pending entry and puts the composer back. Card taps are routed
 * by kind to browser, call, vault or trusted-action handling, and picked files are copied,
 * classified and sent either to the composer or into an active voice call. Tapbacks are debounced
 * per message so that rapid toggles send at most one reaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acheron;
using Windows.Storage.Pickers;

namespace IxvoTia;

public class ChatController {
  /// <summary>
  /// Not assigned by the constructor, yet nearly every member and every speech callback
  /// dereferences it, so it must be set before any of them run.
  /// </summary>
  public ChatViewController vc;

  /// <summary>
  /// Reads come only from realAccessoryView, hopping synchronously to the main queue when called
  /// elsewhere. Writes go to every accessory, asynchronously when off the main queue, so a read
  /// right after an off-main write can still return the old text.
  /// </summary>
  public string inputMessage {
    get {
      if (!DispatchQueue.main.isCurrent) {
        return DispatchQueue.main.sync(() => vc.realAccessoryView.mitraField.text);
      }
      return vc.realAccessoryView.mitraField.text;
    }
    set {
      if (DispatchQueue.main.isCurrent) {
        foreach (var accessory in vc.accessories) {
          accessory.mitraField.text = value;
        }
      } else {
        DispatchQueue.main.async(() => {
          foreach (var accessory in vc.accessories) {
            accessory.mitraField.text = value;
          }
        });
      }
    }
  }

  /// <summary>
  /// Assigning is the only way the accessories learn about changes; mutating the returned list in
  /// place would not reach the views, which is why callers always build a new list.
  /// </summary>
  public List<ChatAttachment> attachments {
    get {
      return _attachments;
    }
    set {
      _attachments = value;
      foreach (var accessory in vc.accessories) {
        accessory.mitraField.attachments = value;
      }
      vc.reloadAccessory();
    }
  }

  /// <summary>
  /// Latest combined transcript. When non-empty it replaces inputMessage in sendMessage unless a
  /// messageOverride is given.
  /// </summary>
  public string dictationMessage = "";

  private List<ChatAttachment> _attachments = new List<ChatAttachment>();
  /// <summary>
  /// Files picked while Observers.room.self_call_sid is non-empty collect here instead of in the
  /// composer. The voice-mode paths empty it once they send or give up.
  /// </summary>
  public List<ChatAttachment> voiceModeAttachments = new List<ChatAttachment>();
  /// <summary>
  /// Set true by attach; the voice-mode completion paths set it back to false.
  /// </summary>
  public bool isUploadingFiles;
  /// <summary>
  /// Blocks re-entry into onSendTapped while an earlier send is still awaiting the server.
  /// </summary>
  private bool isSendInFlight;
  /// <summary>
  /// Tasks of processFileURL calls still running. processFileURL is async void, so this list is the
  /// only way handleVoiceModeFileUploads can wait for them.
  /// </summary>
  private readonly List<Task> fileProcessing = new();
  private readonly TrustedCardActionController trustedCardActions = new();

  /// <summary>
  /// The speech callbacks read vc lazily when they fire, so wiring them here works even though vc
  /// is assigned later.
  /// </summary>
  public ChatController() {
    setupSpeechRecognition();
  }

  /// <summary>
  /// Clears the current assistant so the view shows an unsent draft. It prefetches the
  /// receptionist's first page because a send with no assistant targets the receptionist.
  /// </summary>
  public void enterDraftThread() {
    vc.chatSpace.apply([ChatCommand.setAssistant(null)]);
    vc.refreshComposerPlaceholder(null);
    var receptionistId = Observers.assistants.receptionistId;
    if (receptionistId != null) {
      Observers.messages.fetchFirstPage(receptionistId);
    }
  }

  /// <summary>
  /// Each callback fans its update out to every accessory. Transcript updates also signal typing,
  /// but only for a non-empty transcript while an assistant is current.
  /// </summary>
  private void setupSpeechRecognition() {
    Observers.speechRecognition.onTranscriptUpdate = transcript => {
      dictationMessage = transcript.combined;
      foreach (var accessory in vc.accessories) {
        accessory.mitraField.setDictationTranscript(transcript);
      }
      vc.reloadAccessory();
      if (!transcript.isEmpty) {
        var assistantId = vc.chatSpace.currentAssistantId;
        if (assistantId != null) {
          Postman.userIsTyping(assistantId);
        }
      }
    };

    Observers.speechRecognition.onAudioLevelUpdate = levels => {
      foreach (var accessory in vc.accessories) {
        accessory.mitraField.updateAudioLevels(levels);
      }
    };

    Observers.speechRecognition.onPreparingChange = isPreparing => {
      foreach (var accessory in vc.accessories) {
        accessory.mitraField.setDictationPreparing(isPreparing);
      }
    };

    // Dictation state changes flip both the field and the accessory flags through setDictating.
    Observers.speechRecognition.onStateChange = setDictating;

    Observers.speechRecognition.onError = message => {
      vc.showRecordingError(message);
    };

    // An interrupted dictation is not lost: keepTranscriptAsText moves it into the text field.
    Observers.speechRecognition.onInterrupted = keepTranscriptAsText;
  }

  /// <summary>
  /// attachments is replaced rather than cleared so that its setter pushes the empty list to every
  /// accessory.
  /// </summary>
  public void clearInput() {
    inputMessage = "";
    dictationMessage = "";
    attachments = new List<ChatAttachment>();
    Observers.replies.clearReply();
    vc.reloadAccessory();
  }

  /// <summary>
  /// Puts back exactly what a failed send carried. dictationMessage is cleared so a stale
  /// transcript does not override the restored text on the next send.
  /// </summary>
  public void restoreComposer(string text, List<ChatAttachment> attachments, Message? replyingTo) {
    inputMessage = text;
    dictationMessage = "";
    this.attachments = attachments;
    Observers.replies.replyingTo = replyingTo;
    vc.reloadAccessory();
  }

  /// <summary>
  /// Guards run first and each exits silently: access paused, uploads unfinished, nothing to send,
  /// no user id, usage exhausted, no target.
  /// </summary>
  public async Task sendMessage(string? assistantId, string? messageOverride = null) {
    if (refuseIfAccessPaused()) {
      return;
    }
    // Example: with no override, input "  hi " and an empty dictationMessage, the message is "hi";
    // if dictationMessage is " yo ", it becomes "yo" instead.
    var userMessage = (messageOverride ?? inputMessage).Trim();
    if (messageOverride == null && dictationMessage.Length > 0) {
      userMessage = dictationMessage.Trim();
    }
    var finalAttachments = attachments;
    // Returns without feedback while any upload is unfinished; onSendTapped checks the same
    // condition before it gets here.
    if (!Observers.attachments.areAllUploadsComplete(finalAttachments)) {
      return;
    }
    if (finalAttachments.Count == 0 && userMessage.Length == 0) {
      return;
    }
    var sendUserId = Observers.user.userId;
    if (sendUserId.Length == 0) {
      return;
    }
    // When the chatOut flag is set and confirmChatOut resolves true, the send is abandoned and the
    // out-of-usage alert is shown instead.
    if (Observers.usageWarning.chatOut && await Observers.usageWarning.confirmChatOut()) {
      UsageAlert.presentOutOfUsage(vc, vc.presentUpgrade);
      return;
    }

    // A null assistantId means a brand-new conversation, which goes to the receptionist.
    var isNewConversation = assistantId == null;
    var targetId = assistantId ?? Observers.assistants.receptionistId;
    if (targetId == null) {
      return;
    }

    var (imageUrls, attachmentUrls) = Observers.attachments.getUploadedUrls(finalAttachments);
    var imagePixelDimensions = Observers.attachments.getImagePixelDimensions(finalAttachments);
    var sentAt = new Date();
    var createdAt = (long)sentAt.timeIntervalSince1970;
    // Both reply values are captured here, before clearInput below clears the reply state.
    var replyToId = Observers.replies.replyToId;
    var replyingTo = Observers.replies.replyingTo;
    long? pendingMessageId = null;

    if (isNewConversation) {
      // confirmChatOut may have awaited, so the user is checked again before anything is shown
      // optimistically.
      if (Observers.user.userId != sendUserId) {
        return;
      }
      // For a new conversation the pending message and assistant switch happen before messageData
      // is built, so the chat leaves the welcome state straight away.
      pendingMessageId = Observers.messages.addPending(
        targetId,
        userMessage,
        imageUrls,
        attachmentUrls,
        imagePixelDimensions,
        createdAt: createdAt,
        replyToId: replyToId);
      Daltalia.currentAssistantId = targetId;
      vc.chatSpace.apply([ChatCommand.adoptAssistant(targetId)]);
      vc.hideWelcomeState();
      clearInput();
    }

    // The message gets a fresh uuid. Its replyToId comes from the captured replyingTo message,
    // while the pending entry uses Observers.replies.replyToId.
    var messageData = new MessageStruct {
      id = StringAcheron.uuid(),
      userId = sendUserId,
      assistantId = targetId,
      conversationId = null,
      replyToId = replyingTo?.raw.id,
      role = "user",
      status = null,
      message = userMessage,
      deleted = false,
      body = new MessageBody {
        images = imageUrls,
        attachments = attachmentUrls,
      },
      createdAt = sentAt,
      updatedAt = sentAt,
    };

    if (!isNewConversation) {
      // Existing conversations add the pending message only now; either way it exists before the
      // server insert starts.
      pendingMessageId = Observers.messages.addPending(
        targetId,
        userMessage,
        imageUrls,
        attachmentUrls,
        imagePixelDimensions,
        createdAt: createdAt,
        replyToId: replyToId);
      clearInput();
    }
    Observers.assistants.markAsRead(targetId);
    // Integer form of the uuid, used to tie the Postman post to this message.
    var currentMessageId = Message.stableInt(messageData.id);
    // Every exit after this point, including the early returns, calls endMessageInsert with this
    // reservation.
    var insertReservationId = Postman.beginMessageInsert(targetId, messageData.userId);
    // Bridges the callback API into an await. SetResult throws if a second callback arrives after
    // the first has set the result.
    var inserting = new TaskCompletionSource<(MessageStruct? inserted, DaltaliaAPI.MessageInsertFailure? failure)>();
    DaltaliaAPI.insertConversation(
      messageData,
      inserted => inserting.SetResult((inserted, null)),
      failure => inserting.SetResult((null, failure)));
    var (inserted, failure) = await inserting.Task;
    // If the signed-in user changed during the insert, the result is dropped and the UI is left
    // untouched.
    if (Observers.user.userId != messageData.userId) {
      Postman.endMessageInsert(insertReservationId);
      return;
    }

    // On failure the optimistic message is withdrawn and the composer restored before any alert,
    // so the user can retry the same content.
    if (inserted == null) {
      Postman.endMessageInsert(insertReservationId);
      if (pendingMessageId is { } failedId) {
        Observers.messages.removePending(targetId, failedId);
        vc.chatSpace.apply([ChatCommand.cancelPending(failedId)]);
      }
      restoreComposer(userMessage, finalAttachments, replyingTo);
      if (failure == DaltaliaAPI.MessageInsertFailure.accessLocked) {
        Observers.user.refreshCredits();
        PaywallViewController.presentAccessPaused(vc);
      } else if (failure == DaltaliaAPI.MessageInsertFailure.usageExhausted) {
        Observers.usageWarning.markChatOut();
        UsageAlert.presentOutOfUsage(vc, vc.presentUpgrade);
      } else {
        Log.print("Error attempting to insert message");
      }
      return;
    }

    // Only a confirmed insert is posted; the four nulls are the card fields, which only card
    // actions fill.
    Postman.post(
      messageData.userId,
      userMessage,
      imageUrls,
      attachmentUrls,
      createdAt,
      currentMessageId,
      targetId,
      replyingTo?.raw.id,
      null,
      null,
      null,
      null,
      sentAt.timeIntervalSince1970,
      Observers.calls.isCallInProgress);
    Postman.endMessageInsert(insertReservationId);
  }

  /// <summary>
  /// Each kind ends by clearing the card selection and finishing the action. Browser and call do
  /// this in a finally; vault does it through finish unless an editor took over; trusted actions
  /// finish through sendCardAction or an explicit clear.
  /// </summary>
  public async Task handleCardAction(MessageCardSelection selection, string assistantId) {
    if (selection.kind == "browser") {
      try {
        // Example: for cardId "c1" only actionId "browser_takeover|c1" opens the browser, and only
        // while that assistant is still shown.
        if (selection.actionId == "browser_takeover|" + selection.cardId && vc.chatSpace.currentAssistantId == assistantId) {
          var browser = new BrowserControlViewController(assistantId, selection.cardId, selection.needsUser);
          (vc.presentedViewController ?? vc).present(browser);
        }
      } finally {
        vc.chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId), ChatCommand.finishCardAction(assistantId, selection.cardId)]);
      }
      return;
    }
    if (selection.kind == "call") {
      try {
        var callId = selection.callId;
        if (callId == null) {
          return;
        }
        // fetchCall has a callback API, so a TaskCompletionSource turns it into an await.
        TaskCompletionSource<ConversationStruct?> fetching = new();
        DaltaliaAPI.fetchCall(callId, fetched => {
          fetching.SetResult(fetched);
        });
        var call = await fetching.Task;
        // The user may have switched chats during the fetch; returning still runs the finally
        // below.
        if (vc.chatSpace.currentAssistantId != assistantId) {
          return;
        }
        if (call == null || call.deleted) {
          new Alert(StringAcheron.get_localized("Call Details"), StringAcheron.get_localized("Unavailable")).addAction(StringAcheron.get_localized("OK")).present(vc);
          return;
        }
        var observable = new Call(call);
        Observers.calls.loadObserveds([observable]);
        // Live calls open the live-call UI; ended ones open the activity section at that call.
        if (observable.isLive()) {
          onActiveCallTapped(observable);
        } else {
          Daltalia.rootShell?.activate(ShellSection.activity);
          Daltalia.rootShell?.activityViewController?.navigateTo(observable);
        }
      } finally {
        vc.chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId), ChatCommand.finishCardAction(assistantId, selection.cardId)]);
      }
      return;
    }
    if (selection.kind == "vault") {
      // Once an editor is shown, its onClose runs finish. The finally skips finish in that case so
      // the action stays open while the editor is up.
      var editorPresented = false;
      Action finish = () => vc.chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId), ChatCommand.finishCardAction(assistantId, selection.cardId)]);
      try {
        if (vc.chatSpace.currentAssistantId != assistantId) {
          return;
        }
        if (selection.actionId == "vault_card") {
          var editor = new VaultEntryViewController(null, VaultEntryKind.creditCard, false, null, null) {
            onSaved = () => {
              Observers.messages.hideVaultCard(selection.cardId, assistantId);
              DaltaliaAPI.notifyPaymentCardSaved(assistantId, selection.cardId);
            },
            onClose = finish
          };
          editorPresented = true;
          showVaultEditor(editor, vc);
          return;
        }
        // Split always returns at least one element, so index 0 is safe. Example: "vault_item|X"
        // gives ["vault_item", "X"]. Item kinds that are not forBrowser fall through to the login
        // check, which returns unless the prefix is vault_login.
        var vaultParts = selection.actionId.Split('|');
        if (vaultParts[0] == "vault_item" && vaultParts.Length >= 2) {
          var itemKind = VaultEntryKindExtensions.from(vaultParts[1]);
          if (itemKind != null && itemKind.Value.forBrowser) {
            var editor = new VaultEntryViewController(null, itemKind.Value, false, null, null) {
              onSaved = () => {
                Observers.messages.hideVaultCard(selection.cardId, assistantId);
                DaltaliaAPI.notifyVaultItemSaved(itemKind.Value, assistantId, selection.cardId);
              },
              onClose = finish
            };
            editorPresented = true;
            showVaultEditor(editor, vc);
            return;
          }
        }
        // Login actions have the form vault_login|rowId with an optional third, URL-escaped
        // sign-in host; an empty rowId is rejected.
        if (vaultParts[0] != "vault_login" || vaultParts.Length < 2 || vaultParts[1].Length == 0) {
          return;
        }
        var rowId = vaultParts[1];
        var signIn = vaultParts.Length >= 3 ? Uri.UnescapeDataString(vaultParts[2]) : null;
        try {
          var row = await DaltaliaAPI.fetchVaultRow(rowId);
          // A missing row or one whose body does not resolve to a site shows the unavailable
          // alert.
          if (row == null || VaultBodyVaultSites.resolved(row.body, row.name) is not { } site) {
            vaultUnavailable(vc);
            return;
          }
          // The existing login entry is copied with a record with-expression, so setting origin
          // below does not change row.entry. Any other entry kind starts from a blank login entry.
          var signInEntry = row.entry is { kind: VaultEntryKind.login } ? row.entry with {} : new VaultEntry("", "", "", "", null, null, VaultEntryKind.login, "", "", "", "", "");
          signInEntry.origin = site.origin;
          // The server is consulted only for a non-empty host that differs from the site origin. A
          // refusal returns and lets the finally call finish.
          if (signIn is { Length: > 0 } host && host != site.origin) {
            if (!await DaltaliaAPI.allowSignIn(row, site, host, selection.cardId, assistantId)) {
              return;
            }
            // The host is moved to the end and only the newest four are kept. Example: [a,b,c,d]
            // plus b gives [a,c,d,b]; [a,b,c,d] plus e gives [b,c,d,e].
            signInEntry.signInOrigins = signInEntry.signInOrigins.Where(origin => origin != host).Append(host).TakeLast(4).ToList();
          }
          var editor = new VaultEntryViewController(new VaultItem(row.id, row.name, signInEntry, null, null, null), VaultEntryKind.login, true, Observers.messages.vaultCardFields(selection.cardId, assistantId), null);
          // The card is hidden on every save, but the credential notice is sent only if the saved
          // name still matches the row name.
          editor.onSaved = () => {
            Observers.messages.hideVaultCard(selection.cardId, assistantId);
            if (editor.savedName != row.name) {
              return;
            }
            DaltaliaAPI.notifyCredentialSaved(site.name, site.label, assistantId, selection.cardId);
          };
          editor.onClose = finish;
          editorPresented = true;
          showVaultEditor(editor, vc);
        } catch (Exception) {
          vaultUnavailable(vc);
        }
      } finally {
        if (!editorPresented) {
          finish();
        }
      }
      return;
    }
    if (trustedCardActions.handles(selection)) {
      // TrySetResult tolerates a second callback. Connector changes are taken only after success
      // and ride along with the selection into sendCardAction.
      TaskCompletionSource<bool> performing = new();
      trustedCardActions.perform(selection, vc, succeeded => performing.TrySetResult(succeeded));
      if (await performing.Task) {
        selection.connectorChanges = trustedCardActions.takeConnectorChanges();
        await sendCardAction(selection, assistantId);
      } else {
        vc.chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId), ChatCommand.finishCardAction(assistantId, selection.cardId)]);
      }
      return;
    }
    await sendCardAction(selection, assistantId);
  }

  /// <summary>
  /// The finally always finishes the card action, including on early returns such as an empty user
  /// id. Invalid or refused input also clears the selection.
  /// </summary>
  public async Task sendCardAction(MessageCardSelection selection, string assistantId) {
    var cardId = selection.cardId.Trim();
    var actionId = selection.actionId.Trim();
    var userMessage = selection.responseText.Trim();
    try {
      if (refuseIfAccessPaused()) {
        vc.chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId)]);
        return;
      }
      if (cardId.Length == 0 || actionId.Length == 0 || userMessage.Length == 0) {
        vc.chatSpace.apply([ChatCommand.clearCardSelection(selection.cardId)]);
        return;
      }
      var userId = Observers.user.userId;
      if (userId.Length == 0) {
        return;
      }
      var sentAt = new Date();
      var createdAt = (long)sentAt.timeIntervalSince1970;
      var displayed = new MessageCardSelection(cardId, actionId, userMessage, selection.kind, false) {
        connectorChanges = selection.connectorChanges
      };
      // A message without an interaction body cannot be sent as a card reply, so nothing is sent.
      var messageData = displayed.hiddenInteractionMessage(StringAcheron.uuid(), userId, assistantId, sentAt);
      if (messageData.body.interaction is not { } interaction) {
        return;
      }
      var insertReservationId = Postman.beginMessageInsert(assistantId, messageData.userId);
      var pendingMessageId = Observers.messages.addPending(
        assistantId,
        userMessage,
        createdAt: createdAt,
        interaction: interaction);
      Observers.assistants.markAsRead(assistantId);
      var currentMessageId = Message.stableInt(messageData.id);
      // Delivery is staged before the insert result is known. AlreadySelected discards it, and
      // Failed resumes the card outbox.
      Postman.stageCardDelivery(
        messageData.userId,
        userMessage,
        createdAt,
        currentMessageId,
        messageData.id,
        cardId,
        actionId,
        sentAt.timeIntervalSince1970,
        assistantId);
      var inserting = new TaskCompletionSource<DaltaliaAPI.CardSelectionInsertResult>();
      DaltaliaAPI.insertCardSelection(messageData, result => inserting.SetResult(result));
      var result = await inserting.Task;
      if (Observers.user.userId != messageData.userId) {
        Postman.endMessageInsert(insertReservationId);
        return;
      }
      // For a non-inserted result, the reservation and pending entry are released on every path,
      // and the chat commands run only while that assistant is shown.
      if (result is not DaltaliaAPI.CardSelectionInsertResult.Inserted) {
        if (result is DaltaliaAPI.CardSelectionInsertResult.AlreadySelected) {
          Postman.discardCardDelivery(currentMessageId);
        }
        Postman.endMessageInsert(insertReservationId);
        if (result is DaltaliaAPI.CardSelectionInsertResult.Failed) {
          Postman.resumeCardOutbox();
        }
        Observers.messages.removePending(assistantId, pendingMessageId);
        if (vc.chatSpace.currentAssistantId == assistantId) {
          if (result is DaltaliaAPI.CardSelectionInsertResult.AlreadySelected) {
            vc.chatSpace.apply([ChatCommand.clearCardSelection(cardId), ChatCommand.cancelPending(pendingMessageId)]);
          } else {
            vc.chatSpace.apply([ChatCommand.cancelPending(pendingMessageId), ChatCommand.clearCardSelection(cardId)]);
          }
        }
        // Only Failed shows a server error; AlreadySelected ends silently.
        if (result is DaltaliaAPI.CardSelectionInsertResult.Failed) {
          vc.showServerError();
        }
        return;
      }
      // Awaiting dequeued delays the finally's finishCardAction until Postman has taken this
      // express message off its queue.
      TaskCompletionSource dequeued = new();
      Postman.post(
        messageData.userId,
        userMessage,
        [],
        [],
        createdAt,
        currentMessageId,
        assistantId,
        null,
        cardId,
        actionId,
        currentMessageId,
        messageData.id,
        sentAt.timeIntervalSince1970,
        express: true,
        onDequeued: () => dequeued.TrySetResult());
      Postman.endMessageInsert(insertReservationId);
      await dequeued.Task;
    } finally {
      vc.chatSpace.apply([ChatCommand.finishCardAction(assistantId, cardId)]);
    }
  }

  /// <summary>
  /// Inside a navigation stack the editor is pushed. Otherwise it is wrapped in a popover with a
  /// Cancel button that dismisses it.
  /// </summary>
  private static void showVaultEditor(VaultEntryViewController editor, ChatViewController vc) {
    if (vc.navigationController is { } navigation) {
      navigation.pushViewController(editor);
      return;
    }
    var wrapper = new AENavigationController(editor) {
      modalPresentationStyle = ModalPresentationStyle.popover,
      preferredContentSize = new Windows.Foundation.Size(Units.s(560), Units.s(460))
    };
    editor.navigationItem.leftBarButtonItem = new BarButtonItem(StringAcheron.get_localized("Cancel"), null, null, BarButtonItem.Style.plain, () => editor.dismiss(true));
    vc.present(wrapper);
  }

  private static void vaultUnavailable(ChatViewController vc) {
    new Alert(StringAcheron.get_localized("Unavailable")).addAction(StringAcheron.get_localized("OK")).present(vc);
  }

  /// <summary>
  /// Example: seven files show the alert once, then only the first five are processed.
  /// </summary>
  public void attach(List<Uri> files) {
    if (files.Count == 0) {
      return;
    }
    if (files.Count > 5) {
      new Alert(
        StringAcheron.get_localized("Too Many Files"),
        StringAcheron.get_localized("You can upload up to 5 files at a time. Only the first 5 will be uploaded.")
      )
        .addAction(StringAcheron.get_localized("OK"))
        .present(vc);
    }
    isUploadingFiles = true;
    foreach (var file in files.Take(5)) {
      processFileURL(file);
    }
    // Called right after the processFileURL calls start, before any of them has finished; the
    // delay and fileProcessing in the voice-mode path cover this.
    handleVoiceModeFileUploads();
  }

  /// <summary>
  /// Desktop WinUI pickers need the owner window handle. A cancelled pick yields an empty list,
  /// which attach ignores.
  /// </summary>
  public async void onAttachFilesTapped() {
    FileOpenPicker fileOpenPicker = new();
    fileOpenPicker.FileTypeFilter.Add("*");
    if (Daltalia.window is { } window) {
      WinRT.Interop.InitializeWithWindow.Initialize(fileOpenPicker, WinRT.Interop.WindowNative.GetWindowHandle(window.window));
    }
    var files = await fileOpenPicker.PickMultipleFilesAsync();
    var fileURLs = files.Select(file => new Uri(file.Path)).ToList();
    attach(fileURLs);
  }

  /// <summary>
  /// The task is registered before any await so that voice-mode waiting sees it. Each file gets its
  /// own uuid folder, so two files with the same name do not collide on copy.
  /// </summary>
  public async void processFileURL(Uri url) {
    var processing = new TaskCompletionSource();
    fileProcessing.Add(processing.Task);
    try {
      var safeDir = Path.Combine(Acheron.AcheronApp.directory, "Documents", StringAcheron.uuid());
      Directory.CreateDirectory(safeDir);
      var filename = Path.GetFileName(url.LocalPath);
      var finalPath = Path.Combine(safeDir, filename);
      File.Copy(url.LocalPath, finalPath);

      ChatAttachment.AttachmentType type;
      Image? previewImage = null;
      switch (AttachmentKindMitra.fromExtension(Path.GetExtension(filename).TrimStart('.'))) {
      case AttachmentKind.image: {
        // An image that fails to decode is still attached, but as a plain file without a preview.
        if (await Image.decode(await File.ReadAllBytesAsync(finalPath)) is { } image) {
          type = ChatAttachment.AttachmentType.image;
          previewImage = image;
        } else {
          type = ChatAttachment.AttachmentType.file;
        }
        break;
      }
      case AttachmentKind.audio:
        type = ChatAttachment.AttachmentType.audio;
        break;
      case AttachmentKind.video: {
        type = ChatAttachment.AttachmentType.video;
        var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(finalPath);
        previewImage = await LiveCallController.videoThumbnail(file);
        break;
      }
      default:
        type = ChatAttachment.AttachmentType.file;
        break;
      }

      var newAttachment = new ChatAttachment(new Uri(finalPath), type, previewImage, filename);
      // Outside a voice call the file joins the composer through the attachments setter; during
      // one it is held for the call.
      if (Observers.room.self_call_sid.Length == 0) {
        attachments = [..attachments, newAttachment];
      } else {
        voiceModeAttachments.Add(newAttachment);
      }
      Observers.attachments.startUpload(newAttachment);
    } catch (Exception error) when (error is IOException or UnauthorizedAccessException) {
      new Alert(
        StringAcheron.get_localized("Error"),
        error.Message
      )
        .addAction(StringAcheron.get_localized("OK"))
        .present(vc);
    } finally {
      fileProcessing.Remove(processing.Task);
      processing.TrySetResult();
    }
  }

  /// <summary>
  /// Returns without work when there is no own call sid; otherwise the async overload runs without
  /// being awaited.
  /// </summary>
  private void handleVoiceModeFileUploads() {
    var callSID = Observers.room.self_call_sid;
    if (callSID.Length == 0) {
      return;
    }
    _ = handleVoiceModeFileUploads(callSID);
  }

  private async Task handleVoiceModeFileUploads(string callSID) {
    // The delay gives uploads started by processFileURL time to register. processFileURL is async
    // void, so files still being copied or decoded are awaited through fileProcessing.
    await Task.Delay(500);
    // The list is snapshotted because each processFileURL removes its own task from it when done.
    await Task.WhenAll(fileProcessing.ToList());
    var attachments = voiceModeAttachments.ToList();
    var callId = Observers.calls.activeCalls.FirstOrDefault(call => call.raw.body.provider?.callSid == callSID)?.raw.id;
    // A missing call, no attachments, or uploads that awaitUploads does not confirm all reset the
    // voice-mode state without sending.
    if (callId is null || attachments.Count == 0 || !await Observers.attachments.awaitUploads(attachments, 300)) {
      isUploadingFiles = false;
      voiceModeAttachments = [];
      return;
    }
    var (imageUrls, attachmentUrls) = Observers.attachments.getUploadedUrls(attachments);
    sendVoiceModeMessage(callId, imageUrls, attachmentUrls);
  }

  /// <summary>
  /// Sends an attachments-only call message with empty content. Success and error both reset the
  /// same voice-mode state.
  /// </summary>
  private void sendVoiceModeMessage(string callId, List<string> imageUrls, List<string> attachmentUrls) {
    DaltaliaAPI.injectCallMessage(
      new Dictionary<string, object> {
        ["call_id"] = callId,
        ["content"] = "",
        ["attachments"] = attachmentUrls,
        ["images"] = imageUrls,
        ["timezone"] = TimeZoneInfoAcheron.get_identifier(TimeZoneInfo.Local),
        ["online_search_results"] = new List<object>(),
        ["from_voice_mode"] = true,
      },
      () => {
        isUploadingFiles = false;
        voiceModeAttachments = [];
      },
      error => {
        Log.print("Error sending call message: " + error);
        isUploadingFiles = false;
        voiceModeAttachments = [];
      }
    );
  }

  public bool refuseIfAccessPaused() {
    return PaywallViewController.refuseIfAccessPaused(vc);
  }

  /// <summary>
  /// Guards run in order: a send already running, unfinished uploads, then access paused; the flag
  /// is set only after they pass.
  /// </summary>
  public async void onSendTapped() {
    if (isSendInFlight) {
      return;
    }
    if (!Observers.attachments.areAllUploadsComplete(attachments)) {
      return;
    }
    if (refuseIfAccessPaused()) {
      return;
    }
    isSendInFlight = true;
    try {
      var wasDictating = Observers.speechRecognition.isDictating;
      string? dictatedMessage = null;

      if (wasDictating) {
        // The consumed transcript is passed as the override so sendMessage uses it rather than
        // dictationMessage.
        var transcript = Observers.speechRecognition.consumeTranscriptForSend();
        inputMessage = transcript;
        dictatedMessage = transcript;
      } else {
        // The trimmed field text is written back to every accessory before sending.
        inputMessage = vc.realAccessoryView.mitraField.text.Trim();
      }

      // An empty composer is cleared only when not dictating, so a dictation session is left
      // running.
      if (inputMessage.Length == 0 && attachments.Count == 0) {
        if (!wasDictating) {
          clearInput();
        }
        return;
      }

      if (wasDictating) {
        stopRecording(() => { });
      }

      if (vc.isInWelcomeState) {
        vc.animateWelcomeToChat();
      }

      await sendMessage(vc.chatSpace.currentAssistantId, dictatedMessage);
    } finally {
      isSendInFlight = false;
    }
  }

  /// <summary>
  /// Non-subscribers get the upgrade flow; subscribers get the top-up popover, marked out of
  /// credits at zero or below.
  /// </summary>
  public void presentCreditTopUp() {
    if (!Observers.appStore.isPaidSubscriber) {
      vc.presentUpgrade();
      return;
    }
    vc.present(
      new CreditTopUpPopupViewController {
        outOfCredits = Observers.user.creditsLeft <= 0,
        modalPresentationStyle = ModalPresentationStyle.popover,
        preferredContentSize = CreditTopUpPopupViewController.desktopSize
      }
    );
  }

  /// <summary>
  /// startRecording and stopRecording both call the same toggleDictation; their names state intent
  /// only.
  /// </summary>
  public void onRecordTapped() {
    if (refuseIfAccessPaused()) {
      return;
    }
    vc.programmaticallyDismiss();
    startRecording();
  }

  /// <summary>
  /// Any dictation is stopped and its text discarded before the call starts.
  /// </summary>
  public void startAudioCall() {
    if (Observers.speechRecognition.isDictating) {
      stopRecording(() => { });
      clearDictationContent();
    }

    // An existing in-app VoIP call is reused unless its status is "analyzing" in any case; a null
    // status counts as not analyzing.
    if (Observers.voip.isActive && Observers.calls.activeCalls.FirstOrDefault(call =>
          call.raw.body.isInAppVoip && call.raw.status?.ToLowerInvariant() != "analyzing") is { } current) {
      Observers.room.self_call_sid = current.raw.body.provider?.callSid ?? "";
    } else {
      Observers.room.self_call_sid = "";
      Observers.voip.activate();
    }
    Observers.voip.presentLiveCall(vc);
  }

  /// <summary>
  /// Clears the field text directly on each accessory and leaves attachments untouched.
  /// </summary>
  public void onCancelTapped() {
    stopRecording(() => { });
    clearDictationContent();
    foreach (var accessory in vc.accessories) {
      accessory.mitraField.text = "";
    }
  }

  private void setDictating(bool value) {
    foreach (var accessory in vc.accessories) {
      accessory.mitraField.isDictating = value;
      accessory.isDictating = value;
    }
  }

  private void clearDictationContent() {
    dictationMessage = "";
    foreach (var accessory in vc.accessories) {
      accessory.mitraField.setDictationTranscript(DictationTranscript.empty);
    }
  }

  /// <summary>
  /// The transcript is read before clearDictationContent empties dictationMessage.
  /// </summary>
  private void keepTranscriptAsText() {
    var transcript = dictationMessage.Trim();
    stopRecording(() => { });
    clearDictationContent();
    inputMessage = transcript;
    vc.reloadAccessory();
  }

  /// <summary>
  /// Removal is by url; because each copied file sits in its own folder, urls do not repeat.
  /// </summary>
  public void onAttachmentRemoved(ChatAttachment attachment) {
    attachments = attachments
      .Where(existing => existing.url != attachment.url)
      .ToList();
  }

  public void onActiveCallTapped(Call call) {
    var context = call.raw.body.isInAppVoip ? LiveCallContext.voip : LiveCallContext.modal(call);
    // For in-app VoIP the call's sid becomes the own sid, which also routes later file picks to
    // this call.
    if (call.raw.body.isInAppVoip) {
      Observers.room.self_call_sid = call.raw.body.provider?.callSid ?? "";
    }
    Daltalia.rootShell?.presentLiveCall(context);
  }

  /// <summary>
  /// Returns false without showing anything when no call is active.
  /// </summary>
  public bool onActiveCallsTapped() {
    var activeCalls = Observers.calls.activeCalls;
    if (activeCalls.Count == 0) {
      return false;
    }

    vc.showActiveCallsPopup(activeCalls);
    return true;
  }

  /// <summary>
  /// Start errors are logged and shown on the main queue.
  /// </summary>
  private void startRecording() {
    Observers.speechRecognition.toggleDictation(error => {
      DispatchQueue.main.async(() => {
        if (error != null) {
          Log.print($"Failed to start recording: {error}");
          vc.showRecordingError(error.Message);
        }
      });
    });
  }

  /// <summary>
  /// success runs only when toggling reports no error.
  /// </summary>
  private void stopRecording(System.Action success) {
    Observers.speechRecognition.toggleDictation(error => {
      DispatchQueue.main.async(() => {
        if (error != null) {
          Log.print($"Failed to stop recording: {error}");
          vc.showRecordingError(error.Message);
        } else {
          success();
        }
      });
    });
  }

  public void onMentions(string search) {
    vc.showContactMentionsView(Observers.contacts.fiveFilteredContacts(search));
  }

  public void insertContactMention(Contact contact) {
    var currentText = vc.realAccessoryView.mitraField.textView.text;
    // Only the last '@' is used. Everything after it is replaced by the contact name and a
    // trailing space.
    var atIndex = currentText.LastIndexOf('@');
    if (atIndex >= 0) {
      // Example: "hi @jo" with contact "John" becomes "hi @John ". Text without an '@' is left
      // unchanged, but the mentions view is still hidden.
      var beforeAt = currentText.Substring(0, atIndex + 1);
      var newText = beforeAt + contact.displayName + " ";
      foreach (var accessory in vc.accessories) {
        accessory.mitraField.textView.text = newText;
      }
    }
    vc.hideContactMentionsView();
  }

  /// <summary>
  /// Per message id, the tapback saved before the first unsent tap and the token that cancels its
  /// wait.
  /// </summary>
  private readonly Dictionary<long, (Tapback? saved, CancellationTokenSource cancellation)> pendingTapbacks = new();

  public void onContextMenu(Message message) {
    vc.layoutAll();
  }

  public void onReply(Message message) {
    if (message.id is not { } messageId || vc.chatSpace.preferredIndexPath(messageId) == null) {
      return;
    }
    vc.onReplyStarted(message);
  }

  /// <summary>
  /// Debounces taps for 600 ms. Example: saved A, tap B, then tap A within the window: the first
  /// wait is cancelled, saved stays A, and since the final tapback equals it nothing is sent.
  /// </summary>
  public async void onTapback(Tapback? tapback, Message message) {
    if (message.assistantId is not { } assistantId || message.id is not { } messageId) {
      return;
    }
    var saved = message.tapback;
    if (pendingTapbacks.TryGetValue(messageId, out var pending)) {
      // A quick second tap: the user has not seen the save yet, so it replaces
      // the pending change instead of restarting its confirmation wait.
      saved = pending.saved;
      pending.cancellation.Cancel();
    }
    showTapback(tapback, message);
    var cancellation = new CancellationTokenSource();
    pendingTapbacks[messageId] = (saved, cancellation);
    try {
      // Cancellation surfaces as TaskCanceledException, which ends this superseded tap.
      await Task.Delay(600, cancellation.Token);
    } catch (TaskCanceledException) {
      return;
    }
    pendingTapbacks.Remove(messageId);
    if (tapback == saved) {
      // The last toggle settled back to the saved value — nothing to send.
      Observers.messages.releaseTapback(messageId);
      return;
    }
    DaltaliaAPI.react(
      tapback,
      message,
      assistantId: assistantId,
      success: () => {
        // A newer pending tap keeps the tapback held until its own outcome arrives.
        if (!pendingTapbacks.ContainsKey(messageId)) {
          Observers.messages.releaseTapback(messageId);
        }
      },
      failure: () => {
        if (pendingTapbacks.ContainsKey(messageId)) {
          // A newer tap took over — its own save outcome decides the display.
          return;
        }
        showTapback(saved, message);
        Observers.messages.releaseTapback(messageId);
        if (AEWindow.current is { } window) {
          BannerPresenter.show(StringAcheron.get_localized("Your reaction didn’t save. Please try again."), 9996, window);
        }
      });
  }

  /// <summary>
  /// setTapback returns null when it has nothing to show, and then the view is not touched.
  /// </summary>
  private void showTapback(Tapback? tapback, Message message) {
    if (Observers.messages.setTapback(tapback, message) is { } updated) {
      vc.chatSpace.showTapback(updated);
    }
  }

  public void onChatListTapped() {
    vc.slide(true);
  }

  /// <summary>
  /// The generic greeting shows at once; loadWelcomeSpeech may replace it later.
  /// </summary>
  public void onNewChatTapped() {
    enterDraftThread();
    vc.showWelcomeState(StringAcheron.get_localized("How can I help?"));
    vc.slide(false);
    _ = loadWelcomeSpeech();
  }

  private async Task loadWelcomeSpeech() {
    string welcome;
    try {
      welcome = await DaltaliaAPI.generateWelcomeMessage();
    } catch (Exception) {
      return;
    }
    // If a conversation started while the greeting was generating, the generated text is dropped.
    if (vc.chatSpace.currentAssistantId != null) {
      return;
    }
    vc.showWelcomeState(welcome);
  }

  public void onAudioCallTapped() {
    if (refuseIfAccessPaused()) {
      return;
    }
    // At zero or fewer credits the top-up flow replaces the call.
    if (Observers.user.creditsLeft <= 0) {
      presentCreditTopUp();
      return;
    }
    startAudioCall();
  }

  public void onPhoneCallTapped() {
    if (refuseIfAccessPaused()) {
      return;
    }
    if (Observers.user.creditsLeft <= 0) {
      presentCreditTopUp();
      return;
    }
    // The number is escaped for the tel URI; an empty number or an invalid URI stops here.
    var digits = Uri.EscapeDataString(Observers.user.voip_number);
    if (digits.Length == 0 || !Uri.TryCreate("tel:" + digits, UriKind.Absolute, out var url)) {
      return;
    }
    // Falls back to the receptionist when no chat is open.
    var assistantId = vc.chatSpace.currentAssistantId ?? Observers.assistants.receptionistId;
    if (assistantId == null) {
      return;
    }
    // The dialer opens only after the server prepares the call; a failure is logged and shown as a
    // server error.
    DaltaliaAPI.preparePhoneCall(
      assistantId,
      success: () => ApplicationDaltalia.openDaltalia(url),
      failure: message => {
        Log.print("ChatController: failed to prepare phone call: " + message);
        vc.showServerError();
      });
  }
}

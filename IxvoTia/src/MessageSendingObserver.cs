/*
 * Sends a user's message to an assistant without opening the chat screen, either from a shortcut
 * or from a notification's inline reply. Both entry points first run prepareForHeadlessSend, which
 * needs a Firebase user and loads the account, entitlements, assistants and voices. Then send
 * trims and checks the text, adds a pending message to the local store, inserts the message
 * through the API and passes it to Postman. Only the shortcut path then polls page 0 of the
 * assistant's messages until a non-user reply created at or after the send time completes, fails,
 * or the timeout passes. Failures are thrown as SendError values whose messages are localized text
 * for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

/** Sends shortcut and notification-reply messages without UI. */
public sealed class MessageSendingObserver
{
    /// <summary>
    /// Number of seconds that waitForResponse keeps polling, added to the current time through
    /// addingTimeInterval to get its deadline.
    /// </summary>
    const double responseTimeout = 25;

    /// <summary>
    /// Returns the assistant's plain-text reply. The target is the current assistant, or the
    /// receptionist if there is none, and resolveTargetAssistant stores that choice as the current
    /// assistant.
    /// </summary>
    public async Task<string> sendFromShortcut(string text)
    {
        await prepareForHeadlessSend();
        var assistantId = resolveTargetAssistant();
        if (assistantId is null)
            throw MessageSendingObserver.SendError.userUnavailable;

        // The local send time is the cutoff for which replies count, so older assistant messages
        // on page 0 are ignored.
        var after = await send(text, assistantId);
        return await waitForResponse(assistantId, after);
    }

    /**
     * Sends a message typed in a Windows notification inline reply. The
     * notification carries the assistant id.
     */
    public async Task sendFromNotification(string text, string assistantId)
    {
        await prepareForHeadlessSend();
        // Unlike the shortcut path, this one checks that the assistant named by the notification
        // exists and is not deleted, and it does not wait for a reply.
        var assistant = Observers.assistants.assistant(assistantId);
        if (assistant is null || assistant.deleted)
            throw MessageSendingObserver.SendError.userUnavailable;

        await send(text, assistantId);
    }

    async Task<Date> send(string text, string assistantId)
    {
        var message = text.Trim();
        // Whitespace-only input is empty after Trim and throws before any state changes.
        if (message.Length == 0)
            throw MessageSendingObserver.SendError.emptyMessage;

        // This check comes before the pending message is added, so a paused account leaves nothing
        // to undo.
        if (Observers.appStore.isAccessPaused)
            throw MessageSendingObserver.SendError.accessPaused;

        // Reloads page 0 into the message store before the pending entry is added.
        var rows = await fetchMessages(assistantId);
        Observers.messages.loadObserveds(rows.Select(raw => new Message(raw)).ToList());
        var sentAt = new Date();
        // The cast drops the fraction: an interval of 100.9 seconds becomes 100. clientOrder below
        // keeps the fractional value.
        var createdAt = (long)sentAt.timeIntervalSince1970;
        var pendingMessageId = Observers.messages.addPending(assistantId, message, null, null, null, createdAt);
        Observers.assistants.markAsRead(assistantId, true);
        var outgoing = new MessageStruct {
            id = StringAcheron.uuid(),
            userId = Observers.user.userId,
            assistantId = assistantId,
            conversationId = null,
            replyToId = null,
            role = "user",
            status = null,
            message = message,
            deleted = false,
            body = new MessageBody(),
            createdAt = sentAt,
            updatedAt = sentAt
        };
        // The reservation must be closed with endMessageInsert on every exit below: in the catch,
        // in the signed-out check and after post.
        var insertReservationId = Postman.beginMessageInsert(assistantId, outgoing.userId);

        MessageStruct inserted;
        try
        {
            inserted = await insertConversation(outgoing);
        }
        catch (MessageSendingObserver.SendError error)
        {
            Postman.endMessageInsert(insertReservationId);
            // If the signed-in user changed while the insert was running, this throws notSignedIn
            // before the pending message is removed.
            if (Observers.user.userId != outgoing.userId)
                throw MessageSendingObserver.SendError.notSignedIn;

            // In every other case the pending entry is removed from the store, and any open chat
            // view is told to cancel it.
            Observers.messages.removePending(assistantId, pendingMessageId);
            Daltalia.rootShell?.chatViewController?.chatSpace.apply([ChatCommand.cancelPending(pendingMessageId)]);

            // Only accessPaused triggers a credit refresh. Every other SendError is reported as
            // couldNotSaveMessage.
            if (error.@case == MessageSendingObserver.SendError.Case.accessPaused)
            {
                Observers.user.refreshCredits();
                throw MessageSendingObserver.SendError.accessPaused;
            }

            throw MessageSendingObserver.SendError.couldNotSaveMessage;
        }

        // The user is checked again after a successful insert. The reservation is closed, but the
        // inserted row is left in place.
        if (Observers.user.userId != outgoing.userId)
        {
            Postman.endMessageInsert(insertReservationId);
            throw MessageSendingObserver.SendError.notSignedIn;
        }

        // Derives the numeric id that Postman.post receives from the server's string id.
        var messageId = Message.stableInt(inserted.id);
        Observers.messages.loadObserveds([new Message(inserted)]);

        Postman.post(
            outgoing.userId,
            message,
            [],
            [],
            createdAt,
            messageId,
            assistantId,
            clientOrder: sentAt.timeIntervalSince1970
        );
        Postman.endMessageInsert(insertReservationId);
        // Returns the local send time, not the server's, as the cutoff for waitForResponse.
        return outgoing.createdAt;
    }

    /// <summary>
    /// Must finish before send. It throws notSignedIn with no Firebase user and userUnavailable if
    /// the account still can't be loaded. Assistants and voices load only when their lists are
    /// empty, and they load at the same time as the entitlements.
    /// </summary>
    async Task prepareForHeadlessSend()
    {
        Firebase.configure();
        if (Firebase.userId is not { } userId)
            throw MessageSendingObserver.SendError.notSignedIn;

        Daltalia.userId = userId;
        if (Observers.user.user is null)
            await load(Observers.user);
        if (Observers.user.user is null)
            throw MessageSendingObserver.SendError.userUnavailable;

        await Task.WhenAll(
            Observers.appStore.loadEntitlements(),
            loadIfEmpty(Observers.assistants, Observers.assistants.assistants),
            loadIfEmpty(Observers.voices, Observers.voices.voices)
        );
    }

    string? resolveTargetAssistant()
    {
        // currentAssistantId wins over receptionistId; the result is null only when both are null.
        var assistantId = Daltalia.currentAssistantId ?? Observers.assistants.receptionistId;

        if (assistantId is null)
            return null;

        Daltalia.currentAssistantId = assistantId;
        return assistantId;
    }

    async Task<string> waitForResponse(string assistantId, Date after)
    {
        var deadline = new Date().addingTimeInterval(MessageSendingObserver.responseTimeout);

        // On each pass this reloads page 0 and picks the earliest non-user row created at or after
        // the cutoff. A null status counts as completed, cancelled or error throws responseFailed,
        // and any other status keeps polling. Completed text loses its media markdown and becomes
        // plain text; if nothing is left, a localized note about media is returned.
        while (new Date() < deadline)
        {
            var rows = await fetchMessages(assistantId);
            Observers.messages.loadObserveds(rows.Select(raw => new Message(raw)).ToList());
            var row = rows
                .Where(row => row.createdAt >= after && row.role != "user")
                .OrderBy(row => row.createdAt)
                .FirstOrDefault();

            if (row is not null)
            {
                var status = row.status ?? "completed";
                if (status is "cancelled" or "error")
                    throw MessageSendingObserver.SendError.responseFailed;
                if (status is "completed")
                {
                    var text = MessageTextProcessor.plainText(Message.stripMediaMarkdown(row.message ?? ""));
                    return text.Length == 0
                        ? StringAcheron.localized("Daltalia responded with media. Open the app to view it.")
                        : text;
                }
            }

            // A one-second pause between passes, so at most about 25 passes fit before the
            // timeout; fetch time reduces that number.
            await Task.Delay(1_000);
        }

        throw MessageSendingObserver.SendError.responseTimedOut;
    }

    /// <summary>
    /// Turns the callback API into a task. accessLocked becomes accessPaused and every other
    /// failure becomes couldNotSaveMessage, which send's catch relies on.
    /// </summary>
    Task<MessageStruct> insertConversation(MessageStruct conversation)
    {
        var result = new TaskCompletionSource<MessageStruct>();
        DaltaliaAPI.insertConversation(
            conversation,
            inserted => result.TrySetResult(inserted),
            reason => result.TrySetException(
                reason == DaltaliaAPI.MessageInsertFailure.accessLocked
                    ? MessageSendingObserver.SendError.accessPaused
                    : MessageSendingObserver.SendError.couldNotSaveMessage
            )
        );
        return result.Task;
    }

    Task<List<MessageStruct>> fetchMessages(string assistantId)
    {
        var result = new TaskCompletionSource<List<MessageStruct>>();
        // Page 0 holds the newest messages. The task only finishes if the callback runs.
        DaltaliaAPI.fetchMessages(assistantId, pageNo: 0, conversations => result.TrySetResult(conversations));
        return result.Task;
    }

    /// <summary>
    /// Waits for the observer's initialLoad callback, then feeds the result back into the same
    /// observer through loadObserveds.
    /// </summary>
    static async Task load<T>(Observer<T> observer) where T : Observed
    {
        var result = new TaskCompletionSource<List<T>>();
        observer.initialLoad(observeds => result.TrySetResult(observeds));
        observer.loadObserveds(await result.Task);
    }

    static async Task loadIfEmpty<T>(Observer<T> observer, List<T> values) where T : Observed
    {
        // Any existing item skips the load entirely, so stale but non-empty lists are kept.
        if (values.Count > 0)
            return;

        await load(observer);
    }

    /** Domain errors thrown when a headless send cannot produce a message. */
    public sealed class SendError : Exception
    {
        /// <summary>
        /// Lets callers such as send's catch check which failure happened instead of comparing
        /// message text.
        /// </summary>
        public readonly Case @case;

        SendError(Case @case) : base(description(@case))
        {
            this.@case = @case;
        }

        public static SendError emptyMessage => new(Case.emptyMessage);
        public static SendError notSignedIn => new(Case.notSignedIn);
        public static SendError userUnavailable => new(Case.userUnavailable);
        public static SendError couldNotCreateThread => new(Case.couldNotCreateThread);
        public static SendError couldNotSaveMessage => new(Case.couldNotSaveMessage);
        public static SendError couldNotSendMessage => new(Case.couldNotSendMessage);
        public static SendError responseFailed => new(Case.responseFailed);
        public static SendError responseTimedOut => new(Case.responseTimedOut);
        public static SendError accessPaused => new(Case.accessPaused);
        /// <summary>
        /// Gives the same localized text as Exception.Message.
        /// </summary>
        public string errorDescription => Message;

        /// <summary>
        /// responseTimedOut has no arm of its own and uses the default text, which says the message
        /// was sent.
        /// </summary>
        static string description(Case @case) => @case switch {
            Case.emptyMessage => StringAcheron.localized("Please provide a message."),
            Case.accessPaused => StringAcheron.localized("Subscribe in the app to keep messaging Daltalia."),
            Case.notSignedIn => StringAcheron.localized("Open Daltalia and sign in before using this shortcut."),
            Case.userUnavailable => StringAcheron.localized("Daltalia couldn't load your account. Please try again."),
            Case.couldNotCreateThread => StringAcheron.localized("Daltalia couldn't send your message. Please try again."),
            Case.couldNotSaveMessage => StringAcheron.localized("Daltalia couldn't save your message. Please try again."),
            Case.couldNotSendMessage => StringAcheron.localized("Daltalia couldn't send your message. Please try again."),
            Case.responseFailed => StringAcheron.localized("Daltalia couldn't complete the response. Please try again."),
            _ => StringAcheron.localized("Your message was sent, but Daltalia is still responding. Check the app shortly.")
        };

        public enum Case
        {
            emptyMessage,
            notSignedIn,
            userUnavailable,
            couldNotCreateThread,
            couldNotSaveMessage,
            couldNotSendMessage,
            responseFailed,
            responseTimedOut,
            accessPaused
        }
    }
}

/*
 * Defines the chat's commands as a closed family of immutable records, each variant nested in the
 * abstract ChatCommand base and built through a lower-case static factory of the same meaning. The
 * factories return the base type, so a caller sees only ChatCommand and must test the runtime type
 * to read a variant's fields. Because every variant is a record, two commands of the same type
 * with equal fields compare equal and hash alike, which matters wherever commands are deduplicated
 * or compared.
 */
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia
{
	abstract public record ChatCommand
	{
		/// <summary>
		/// Built once and shared, since RefreshAppearance carries no data; every use of this field
		/// yields the same object, and any separately created RefreshAppearance still compares
		/// equal to it.
		/// </summary>
		public static readonly ChatCommand refreshAppearance = new RefreshAppearance ();

		public static ChatCommand setAssistant (string assistantId) => new SetAssistant (assistantId);

		public static ChatCommand adoptAssistant (string assistantId) => new AdoptAssistant (assistantId);

		/// <summary>
		/// The list passed in is stored by reference, so later changes to it are visible through
		/// the command, and equality compares list identity, not contents.
		/// </summary>
		public static ChatCommand load (List<Message> messages) => new Load (messages);

		public static ChatCommand push (Message message) => new Push (message);

		public static ChatCommand startThinking (Message message) => new StartThinking (message);

		public static ChatCommand think (Message message) => new Think (message);

		public static ChatCommand endThinking (Message message) => new EndThinking (message);

		/// <summary>
		/// CancelThinking, CancelPending and RemoveCollaboration all carry a bare long id, so only
		/// the record type tells them apart; equal ids in different variants never compare equal.
		/// </summary>
		public static ChatCommand cancelThinking (long id) => new CancelThinking (id);

		public static ChatCommand cancelPending (long id) => new CancelPending (id);

		public static ChatCommand removeCollaboration (long id) => new RemoveCollaboration (id);

		public static ChatCommand resolveCard (string cardId, string actionId) => new ResolveCard (cardId, actionId);

		public static ChatCommand clearCardSelection (string cardId) => new ClearCardSelection (cardId);

		public static ChatCommand finishCardAction (string assistantId, string cardId) => new FinishCardAction (assistantId, cardId);

		public static ChatCommand prepend (List<Message> messages) => new Prepend (messages);

		/// <summary>
		/// Omitting rowWidth yields Resize with rowWidth null, which differs in equality from
		/// passing an explicit width, for example resize(320, 480) versus resize(320, 480, 320).
		/// </summary>
		public static ChatCommand resize (double width, double height, double? rowWidth = null) => new Resize (width, height, rowWidth);

		public static ChatCommand setInsets (double top, double bottom, ChatAnimation animation, bool glued) => new SetInsets (top, bottom, animation, glued);

		public static ChatCommand scrollToBottom (bool animated, ChatAnimation animation) => new ScrollToBottom (animated, animation);

		public static ChatCommand scrollToMessage (long id, bool animated, AETableView.ScrollPosition position) => new ScrollToMessage (id, animated, position);

		public static ChatCommand setHidden (bool hidden) => new SetHidden (hidden);

		public static ChatCommand setAlpha (double alpha) => new SetAlpha (alpha);

		public static ChatCommand refreshCalls (List<ConversationStruct> activeCalls) => new RefreshCalls (activeCalls);

		public static ChatCommand refreshCallHeader (Message message) => new RefreshCallHeader (message);

		public static ChatCommand applyAnnotations (long messageId) => new ApplyAnnotations (messageId);

		public static ChatCommand remeasureAttachments (long messageId) => new RemeasureAttachments (messageId);

		/// <summary>
		/// Record equality compares the delegate, so two Callback commands are equal only when
		/// their actions have the same target and method.
		/// </summary>
		public static ChatCommand callback (Action work) => new Callback (work);

		public sealed record SetAssistant (string assistantId) : ChatCommand;

		public sealed record AdoptAssistant (string assistantId) : ChatCommand;

		public sealed record Load (List<Message> messages) : ChatCommand;

		public sealed record Push (Message message) : ChatCommand;

		public sealed record StartThinking (Message message) : ChatCommand;

		public sealed record Think (Message message) : ChatCommand;

		public sealed record EndThinking (Message message) : ChatCommand;

		public sealed record CancelThinking (long id) : ChatCommand;

		public sealed record CancelPending (long id) : ChatCommand;

		public sealed record RemoveCollaboration (long id) : ChatCommand;

		public sealed record ResolveCard (string cardId, string actionId) : ChatCommand;

		public sealed record ClearCardSelection (string cardId) : ChatCommand;

		public sealed record FinishCardAction (string assistantId, string cardId) : ChatCommand;

		public sealed record Prepend (List<Message> messages) : ChatCommand;

		public sealed record Resize (double width, double height, double? rowWidth) : ChatCommand;

		public sealed record SetInsets (double top, double bottom, ChatAnimation animation, bool glued) : ChatCommand;

		public sealed record ScrollToBottom (bool animated, ChatAnimation animation) : ChatCommand;

		public sealed record ScrollToMessage (long id, bool animated, AETableView.ScrollPosition position) : ChatCommand;

		public sealed record SetHidden (bool hidden) : ChatCommand;

		public sealed record SetAlpha (double alpha) : ChatCommand;

		/// <summary>
		/// Declared without a parameter list, so it has no fields and all its instances are equal.
		/// </summary>
		public sealed record RefreshAppearance : ChatCommand;

		/// <summary>
		/// Like Load and Prepend, the active-call list is held by reference rather than copied.
		/// </summary>
		public sealed record RefreshCalls (List<ConversationStruct> activeCalls) : ChatCommand;

		public sealed record RefreshCallHeader (Message message) : ChatCommand;

		public sealed record ApplyAnnotations (long messageId) : ChatCommand;

		public sealed record RemeasureAttachments (long messageId) : ChatCommand;

		public sealed record Callback (Action work) : ChatCommand;
	}
}

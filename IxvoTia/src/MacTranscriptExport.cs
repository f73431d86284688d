/*
 * Exports the current assistant thread as a plain-text file. exportCurrentThread checks for a
 * selected assistant and at least one visible message, showing an alert and stopping if either is
 * missing. It then builds the text through renderTranscript, headerLine and formatMessage, and
 * hands it to presentExportPicker. That method is async void, so exportCurrentThread returns
 * before the user picks a file and before anything is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acheron;

#nullable enable

namespace IxvoTia {

    /// Plain-text transcript export for the current thread.
    public static class MacTranscriptExport {

        public static void exportCurrentThread() {
            string? assistantId = Daltalia.currentAssistantId;
            if (assistantId == null) {
                presentAlert(
                    Acheron.StringAcheron.get_localized("Assistants"),
                    Acheron.StringAcheron.get_localized("Choose an assistant first, then try Export Transcript again.")
                );
                return;
            }

            // Hidden interactions are left out, so the header count covers only visible messages;
            // sorting by the thread's own order (Message.ascending, which breaks whole-second
            // created_at ties) orders the transcript oldest first whatever order trailing returns.
            List<Message> messages = Observers.messages.trailing(assistantId).Where(message => !message.isHiddenInteraction).OrderBy(message => message, Comparer<Message>.Create(Message.ascending)).ToList();
            // Checked after hidden interactions are filtered out, so a thread holding only hidden
            // messages also gets this alert.
            if (messages.Count == 0) {
                presentAlert(
                    Acheron.StringAcheron.get_localized("Chat"),
                    Acheron.StringAcheron.get_localized("There are no messages to export yet.")
                );
                return;
            }

            presentExportPicker(renderTranscript(messages, assistantId), assistantId);
        }

        static string renderTranscript(List<Message> messages, string assistantId) {
            // With two messages the result is the four header lines, a blank line, the first
            // message, a blank line, the second message and a final newline.
            return headerLine(assistantId, messages.Count) + "\n\n" +
                   string.Join("\n\n", messages.Select(formatMessage)) +
                   "\n";
        }

        static string headerLine(string assistantId, int count) {
            const string LINE_BREAK = "\n";
            // N0 adds group separators for the app locale, so 1234 becomes "1,234" under en-US.
            // The export time is read separately from the one in the suggested file name, so the
            // two can differ by a minute.
            string[] lines = new[] {
                "Mitra — " + Acheron.StringAcheron.get_localized("Transcript"),
                Acheron.StringAcheron.get_localized("Assistant") + ": " + assistantId,
                Acheron.StringAcheron.get_localized("Messages") + ": " + count.ToString("N0", Daltalia.appLocale),
                Acheron.StringAcheron.get_localized("Exported") + ": " + DateTime.Now.ToString("g", Daltalia.appLocale),
            };
            return string.Join(LINE_BREAK, lines);
        }

        static string formatMessage(Message message) {
            string speaker = message.isUser ? Acheron.StringAcheron.get_localized("You") : "Mitra";
            // created_at holds Unix seconds and is shown in the machine's local time zone.
            string timestamp = DateTimeOffset.FromUnixTimeSeconds(message.created_at).LocalDateTime.ToString("g", Daltalia.appLocale);
            // User text is kept exactly as typed; only assistant replies go through
            // stripMediaMarkdown.
            string body = message.isUser ? message.message : Message.stripMediaMarkdown(message.message);
            return $"[{timestamp}] {speaker}:\n{body}";
        }

        static async void presentExportPicker(string text, string assistantId) {
            Acheron.AEWindow? window = Daltalia.window;
            // Without a window the picker cannot be tied to a handle, so the export ends without
            // any message.
            if (window == null) {
                return;
            }

            var picker = new Windows.Storage.Pickers.FileSavePicker {
                SuggestedFileName = $"Mitra-thread-{assistantId}-{DateTime.Now:yyyy-MM-dd-HHmm}"
            };
            picker.FileTypeChoices.Add(Acheron.StringAcheron.get_localized("Text"), new List<string>() { ".txt" });
            // A desktop WinUI app must give the picker its owner window handle before it can be
            // shown.
            WinRT.Interop.InitializeWithWindow.Initialize(picker, WinRT.Interop.WindowNative.GetWindowHandle(window.window));

            Windows.Storage.StorageFile? file = await picker.PickSaveFileAsync();
            // A null file means the user cancelled the dialog.
            if (file == null) {
                return;
            }

            try {
                await Windows.Storage.FileIO.WriteTextAsync(file, text);
            } catch (Exception ex) {
                Acheron.Log.print("⚠️ Failed to write transcript file: " + ex);
            }
        }

        static void presentAlert(string title, string message) {
            new Alert(
                title,
                message,
                Alert.Style.alert
            ).addAction(Acheron.StringAcheron.get_localized("OK"), Alert.ActionStyle.@default, null).present();
        }
    }
}

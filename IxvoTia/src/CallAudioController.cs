/*
 * Describes call audio choices and uploads or removes custom audio files. Extension helpers map a
 * CallAudioKind to a settings key, a title and a built-in sound name, and they read a
 * CallAudioStruct as off, built-in or custom. They also give each choice a label and compare two
 * choices. chooseFile checks the picked file and passes it to upload, which stores it through
 * Firebase and then registers the stored path with DaltaliaAPI. On the main queue, upload and
 * remove write the server's reply into the current user's raw data before telling vc.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Acheron;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using WinRT.Interop;

namespace IxvoTia;

public static class CallAudioKindExtensions
{
    /// <summary>
    /// Only hold has its own key; every other kind falls through to the background audio key.
    /// </summary>
    public static string settingsKey(this CallAudioKind kind) => kind switch
    {
        CallAudioKind.hold => "holdMusic",
        _ => "backgroundAudio",
    };

    public static string title(this CallAudioKind kind) => kind switch
    {
        CallAudioKind.hold => "Hold Music".localized,
        _ => "Background Audio".localized,
    };

    public static string soundName(this CallAudioKind kind) => kind switch
    {
        CallAudioKind.hold => "Calm instrumental".localized,
        _ => "Office ambience".localized,
    };
}

public static class CallAudioChoice
{
    /// <summary>
    /// Each read builds a new value, so callers never share one instance.
    /// </summary>
    public static CallAudioStruct builtIn => new CallAudioStruct { mode = "default" };
    public static CallAudioStruct off => new CallAudioStruct { mode = "off" };

    /// <summary>
    /// A "custom" mode with a null or empty path is not custom and not off, so label and same treat
    /// it like the built-in choice.
    /// </summary>
    public static bool isCustom(this CallAudioStruct audio) => audio.mode == "custom" && !string.IsNullOrEmpty(audio.path);
    public static bool isOff(this CallAudioStruct audio) => audio.mode == "off";

    public static string label(this CallAudioStruct audio, CallAudioKind kind)
    {
        if (audio.isOff()) return "Off".localized;
        // A stored name wins; otherwise the text after the last '/' is used, e.g. "a/b/rain.mp3"
        // gives "rain.mp3", and a null path gives "".
        if (audio.isCustom()) return audio.name ?? (audio.path ?? "").Split('/').Last();
        return kind.soundName();
    }

    /// <summary>
    /// The kind passed is only read by label's built-in branch, which this condition excludes, so
    /// hold here does not affect the result.
    /// </summary>
    public static string summary(this CallAudioStruct audio) => (audio.isOff() || audio.isCustom()) ? audio.label(CallAudioKind.hold) : "Default".localized;

    public static bool same(this CallAudioStruct audio, CallAudioStruct other)
    {
        if (other == null) return false;
        // Custom choices match only by path, and names are ignored; a custom choice never matches
        // a non-custom one.
        if (audio.isCustom() || other.isCustom()) return audio.isCustom() && other.isCustom() && audio.path == other.path;
        // Two non-custom choices match when both or neither are off, so "default" matches any
        // other mode that isn't off.
        return audio.isOff() == other.isOff();
    }
}

/// Uploads and removes custom audio files.
public class CallAudioController
{
    public CallAudioViewController? vc;

    private static string tooBig => "Daltalia couldn’t use that file. Try a different audio file.".localized;
    private static string uploadFailed => "That audio file couldn’t be uploaded. Please try again.".localized;

    /// <summary>
    /// IntPtr.Zero when no main window exists.
    /// </summary>
    private static IntPtr windowHandle => Daltalia.window is { } window ? WindowNative.GetWindowHandle(window.window) : IntPtr.Zero;

    /// Ask the user to pick an audio file, refusing one that's too large.
    public async void chooseFile()
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.MusicLibrary };
        foreach (var type in new[] { ".mp3", ".m4a", ".wav", ".aac", ".ogg", ".flac", ".aiff", ".wma" }) picker.FileTypeFilter.Add(type);
        InitializeWithWindow.Initialize(picker, windowHandle);
        var file = await picker.PickSingleFileAsync();
        if (file == null) return;
        // A picked item with no path, or one not found on disk, is reported like a failed upload.
        if (file.Path.Length == 0 || !File.Exists(file.Path)) { fail(uploadFailed); return; }
        // The limit is 20 MiB (20,971,520 bytes); a file of exactly that size is accepted.
        if (new FileInfo(file.Path).Length > 20L * 1024 * 1024) { fail(tooBig); return; }
        // The name drops the extension ("Rain.mp3" becomes "Rain"), and an empty content type is
        // sent as audio/mpeg.
        upload(file.Path, Path.GetFileNameWithoutExtension(file.Name), file.ContentType.Length == 0 ? "audio/mpeg" : file.ContentType);
    }

    private void fail(string message)
    {
        // Without a view controller, the message is dropped and no flag is reset.
        if (vc == null) return;
        vc.uploading = false;
        vc.alert(message);
    }

    private void upload(string path, string name, string contentType)
    {
        if (vc != null) vc.uploading = true;
        Firebase.uploadCallAudio(path, contentType, (gcsPath, error) =>
        {
            // Only a null stored path counts as failure; the error value is not read.
            if (gcsPath == null) { fail(uploadFailed); return; }
            DaltaliaAPI.saveCallAudio(gcsPath, name, (audio, files) =>
            DispatchQueue.main.async(() =>
            {
                var user = Observers.user.user;
                // An empty server list is replaced by a list holding just the saved file.
                if (user != null) { user.raw.call_audio_files = files.Count > 0 ? files : [audio]; }
                if (vc == null) return;
                vc.uploading = false;
                vc.pick(audio);
            }),
            _ => DispatchQueue.main.async(() =>
            {
                // A failed save shows the too-large message, not the generic upload message.
                fail(tooBig);
            }));
        });
    }

    /// Remove an uploaded audio file and persist every remaining call-audio file setting.
    public void remove(CallAudioStruct audio)
    {
        var path = audio.path;
        // With no path there is nothing to send, so the uploading flag is left untouched.
        if (path == null) return;
        if (vc != null) vc.uploading = true;
        DaltaliaAPI.removeCallAudio(path, (files, hold, background) =>
        DispatchQueue.main.async(() =>
        {
            var user = Observers.user.user;
            // The remaining files and both settings are replaced together, so the local user
            // matches the server's reply.
            if (user != null) { user.raw.call_audio_files = files; user.raw.hold_music = hold; user.raw.background_audio = background; }
            if (vc == null) return;
            vc.uploading = false;
            vc.removed(audio);
        }),
        _ => DispatchQueue.main.async(() =>
        {
            fail("That audio file couldn’t be removed. Please try again.".localized);
        }));
    }
}

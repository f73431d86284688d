/*
 * Returns a captured or picked file. For photos, when the GTK thread is available and a camera is
 * found, the camera window is tried first. Video requests, a missing camera or a failed capture
 * fall back to a file picker filtered by extension.
 */
using Acheron;
using IxvoTia;
using Windows.Storage.Pickers;

namespace Microsoft.Windows.Media.Capture;

// Typed picker on linux: the camera window in the GTK process for photos, the file picker otherwise
public sealed class CameraCaptureUI(Microsoft.UI.WindowId window)
{
    public async Task<global::Windows.Storage.StorageFile> CaptureFileAsync(CameraCaptureUIMode mode)
    {
        if (mode != CameraCaptureUIMode.Video && GtkThread.available)
        {
            string device = CameraWindow.find();
            if (device is not null)
            {
                (CameraWindow.Outcome outcome, string path) = await new CameraWindow(device).run();
                // Cancelling in the camera window returns null without opening the picker; any
                // other outcome, or a photo without a path, continues to the picker.
                if (outcome is CameraWindow.Outcome.photo && path is not null)
                    return await global::Windows.Storage.StorageFile.GetFileFromPathAsync(path);
                if (outcome is CameraWindow.Outcome.canceled)
                    return null;
                // Failed: fall through to the picker
            }
        }
        FileOpenPicker picker = new()
        {
            SuggestedStartLocation = PickerLocationId.PicturesLibrary,
            ViewMode = PickerViewMode.Thumbnail
        };
        // Video mode filters to common video containers; every other mode filters to image
        // formats.
        foreach (string extension in mode == CameraCaptureUIMode.Video ? new[] { ".mp4", ".webm", ".mov", ".mkv" } : new[] { ".jpg", ".jpeg", ".png", ".heic", ".webp" })
            picker.FileTypeFilter.Add(extension);
        return await picker.PickSingleFileAsync();
    }
}

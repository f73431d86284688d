/*
 * Capture modes: photo or video, photo only, or video only.
 */
namespace Microsoft.Windows.Media.Capture
{
    public enum CameraCaptureUIMode
    {
        PhotoOrVideo = 0,
        Photo = 1,
        Video = 2
    }
}

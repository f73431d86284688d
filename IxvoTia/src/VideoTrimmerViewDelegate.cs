/*
 * Video trimmer callbacks reporting start, end and seek times as doubles.
 */
using Microsoft.UI.Xaml;
using MediaElement = Microsoft.UI.Xaml.Controls.MediaPlayerElement;

namespace IxvoTia;

public interface VideoTrimmerViewDelegate
{
    void trimmerDidChangeStartTime(double time);
    void trimmerDidChangeEndTime(double time);
    void trimmerDidSeekTo(double time);
}

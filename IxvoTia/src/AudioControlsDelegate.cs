/*
 * Audio playback control callbacks for play, ten-second skips and slider release.
 */
using Microsoft.UI.Xaml;
using MediaElement = Microsoft.UI.Xaml.Controls.MediaPlayerElement;

namespace IxvoTia;

public interface AudioControlsDelegate
{
    void onPlayTapped();
    void onBack10sTapped();
    void onAhead10sTapped();
    void onSliderReleased(double value);
}

/*
 * Plays one video from a URL over a black background that fills the view, with the element's
 * transport controls on. The player is built and attached in the constructor and starts by itself
 * through AutoPlay. Teardown pauses the player and calls release on the element.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace Acheron;

// One video, full screen, the system controls on top. Teardown pauses the player and releases it
// from the element.
public class PlayerViewController : AEViewController
{
    private readonly MediaPlayer player;
    private readonly MediaPlayerElement element = new() { AreTransportControlsEnabled = true, Stretch = Stretch.Uniform };

    public PlayerViewController(System.Uri url)
    {
        player = new MediaPlayer { Source = MediaSource.CreateFromUri(url), AutoPlay = true };
        element.attach(player);
    }

    public override void viewDidLoad()
    {
        base.viewDidLoad();
        view.backgroundColor = ColorAcheron.black;
        view.addSubview(element);
    }

    public override void viewDidLayoutSubviews()
    {
        base.viewDidLayoutSubviews();
        // Each layout pass sizes the element to the whole view, and Uniform stretch keeps the
        // video's aspect ratio.
        element.topLeft(0, 0, view.width, view.height);
    }

    public override void teardown()
    {
        base.teardown();
        player.Pause();
        element.release();
    }
}

/*
 * Audio tile for a stacked gallery, kept in sync with the shared Observers.inlineAudio state. The
 * constructor draws a placeholder from the url's extension and shows a play icon. configure stores
 * the resolved Uri and subscribes to the observer's current-url and playing flows, so each change
 * re-reads isPlayingURL and swaps the icon. Until configure runs, audioURL is null, so taps,
 * refreshes and pauseIfPlaying all do nothing.
 */
namespace IxvoTia
{
    using System;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Media;    
    using Windows.Foundation;
    
    using Acheron;
    
    
    // A square, image-only tile for an audio attachment shown in a stacked gallery. Displays the
    // file-type placeholder with a centered play control; tapping it toggles playback through the
    // shared observed inline-audio player, so position and play state live on the observer rather
    // than the view (cells are recycled).
    public class AttachmentAudioTileView : AEView
    {
        /// <summary>
        /// The placeholder is always rendered at 320x320 and scaled to the tile by aspect fill.
        /// </summary>
        static readonly Windows.Foundation.Size placeholderSize = new Windows.Foundation.Size(320f, 320f);

        Uri audioURL;
        readonly string clipIdentity;
        readonly string fileExtension;

        readonly ImageView backgroundImageView = new ImageView(null) { contentMode = ImageView.ContentMode.scaleAspectFill };
        readonly AEButton playButton = AEButtonMitra.mitraSystem();
        /// <summary>
        /// Holds the flow subscriptions; configure cancels it and creates a new one, so a
        /// reconfigured tile drops the sinks from its previous url.
        /// </summary>
        Scope scope = new Scope();
        
        public AttachmentAudioTileView(string urlString)
        {
            clipIdentity = Attachment.clipIdentity(urlString);
            this.addSubview(backgroundImageView);
            playButton.tintColor = ColorAcheron.white;
            playButton.addAction(togglePlayback);

            this.addSubview(playButton);
            updateButton(false);
                                    
            var extension = AttachmentKindMitra.extractExtension(urlString);
            // A url with no extension is drawn with the mp3 placeholder.
            fileExtension = extension.Length == 0 ? "mp3" : extension;
            backgroundImageView.image = AttachmentPlaceholder.image(fileExtension, placeholderSize);            
        }
        
        /// <summary>
        /// Redraws the placeholder with the same extension and size as the constructor.
        /// </summary>
        public void updateAppearance()
        {
           backgroundImageView.image = AttachmentPlaceholder.image(fileExtension, placeholderSize);
        }
        
        public void configure(Uri url)
        {
            audioURL = url;
            scope.cancel();
            scope = new Scope();
            var observer = Observers.inlineAudio;
            // Both flows trigger the same refresh; the emitted value is ignored and the play state
            // is re-read from the observer.
            observer.currentURLFlow.sink(scope, this, (tile, _) => tile.refreshFromController());
            observer.isPlayingFlow.sink(scope, this, (tile, _) => tile.refreshFromController());
            // Refreshing at once sets the icon for the current state without waiting for the next
            // emission.
            refreshFromController();
        }
        
        // Stops playback if this tile's clip is the one currently playing.
        public void pauseIfPlaying()
        {
            var url = audioURL;
            // A tile counts as playing only when both the resolved url and the clip identity match
            // the observer.
            if (url == null || Observers.inlineAudio.isPlayingURL(url, clipIdentity) == false)
                return;
            Observers.inlineAudio.pause();
        }

        void togglePlayback()
        {
            var url = audioURL;
            if (url == null)
                return;
            Observers.inlineAudio.toggle(url, clipIdentity);
        }
        
        void refreshFromController()
        {
            var url = audioURL;
            if (url == null)
                return;
            updateButton(Observers.inlineAudio.isPlayingURL(url, clipIdentity));
        }
        
        void updateButton(bool playing)
        {
            playButton.image = ImageDaltalia.daltalia(playing ? "pause.circle.fill" : "play.circle.fill");
        }
        
        public override void layoutSubviews()
        {
            backgroundImageView.topLeft(0, 0, this.width, this.height);
            // The play button is a fixed s(80) square centered in the tile, whatever the tile's
            // size.
            var size = Units.s(80);
            playButton.imageSize = size;
            playButton.center(0, 0, size, size);            
        }
    }
}

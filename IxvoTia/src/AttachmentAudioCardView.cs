/*
 * Inline audio card that hosts a CompactAudioPlayerView filling its bounds. The player is primed
 * with the clip identity at construction and receives the resolved Uri later through configure.
 */
namespace IxvoTia
{
    using System;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Automation;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Documents;
    using Microsoft.UI.Xaml.Input;
    using Microsoft.UI.Xaml.Media;
    using Microsoft.UI.Xaml.Media.Imaging;
    using Windows.UI.Text;
    using Windows.Foundation;
    using System.Net.Http;
    using System.Text.Json;
    
    using Acheron;
    
    
    // Inline audio card for a bubble: wraps the shared compact player.
    public class AttachmentAudioCardView : AEView
    {
        CornerRadius? _corners;
        
        public CornerRadius? corners
        {
            get => _corners;
            // Rounding is applied only in layoutSubviews, so any change to corners must request a
            // new layout.
            set
            {
                _corners = value;
                setNeedsLayout();
            }
        }
        
        readonly CompactAudioPlayerView playerView = new CompactAudioPlayerView();
        
        public AttachmentAudioCardView(string urlString)
        {
            this.addSubview(playerView);
            playerView.prime(Attachment.clipIdentity(urlString));
        }

        public void updateAppearance()
        {
        }
        
        public void configure(Uri url)
        {
            playerView.configure(url);
        }

        // Stops the inline player if it is the active one.
        public void pauseIfPlaying()
        {
            playerView.pauseIfPlaying();
        }

        public override void layoutSubviews()
        {
            // With no custom corners, the card uses a uniform s(14) cornerRadius. Custom corners
            // go through clipCorners, which allows a different radius per corner.
            var rounding = corners ?? new CornerRadius(Units.s(14));
            
            if (corners != null)
                this.clipCorners(rounding);
            else
                this.cornerRadius = Units.s(14);
            playerView.topLeft(0, 0, this.width, this.height);
        }
    }
}

/*
 * Classifies attachment URLs and builds sized attachment views for message bubbles.
 * AttachmentType.fromURL maps a url to a case through AttachmentKindMitra.from, and make switches
 * on that case to pick one of the from* factories. Each factory pairs a view with the size the
 * bubble should reserve. attachmentRowHeight and imageHeight compute the same heights ahead of
 * view creation, using a cached image size when one is known. URLs whose path ends in /media/sign
 * carry the file path in their path query parameter; clipIdentity and resolveURL read it, and
 * resolveURL signs it asynchronously before audio views are given a fetchable Uri.
 */
namespace IxvoTia
{
    using System;
    using System.Collections.Generic;
    using System.IO;     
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
    using System.Linq;
    using Windows.Storage.Pickers;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Navigation;
    
    using Acheron;
    
    
    public abstract record AttachmentType {
        public static AttachmentType image(string url) => new Image(url);
        public static AttachmentType video(string url) => new Video(url);
        public static AttachmentType audio(string url) => new Audio(url);
        public static AttachmentType file(string url) => new File(url);
        
        public sealed record Image(string url) : AttachmentType;
        public sealed record Video(string url) : AttachmentType;
        public sealed record Audio(string url) : AttachmentType;
        public sealed record File(string url) : AttachmentType;
        
        /// <summary>
        /// Anything AttachmentKindMitra.from does not classify as image, video or audio falls
        /// back to File, so every url maps to some case.
        /// </summary>
        public static AttachmentType fromURL(string urlString) {
            switch (AttachmentKindMitra.from(urlString)) {
                case AttachmentKind.image: return AttachmentType.image(urlString);
                case AttachmentKind.video: return AttachmentType.video(urlString);
                case AttachmentKind.audio: return AttachmentType.audio(urlString);
                default: return AttachmentType.file(urlString);
            }            
        }
    }
    
    /// <summary>
    /// Immutable pairing of a kind, its source url, the view created for it and the size reserved
    /// for that view; all four are set once in the constructor.
    /// </summary>
    public class Attachment
    {
        public enum Kind { image, video, audio, @file }
        
        public readonly Kind kind;
        public readonly string url;
        public readonly Microsoft.UI.Xaml.UIElement view;
        public readonly Windows.Foundation.Size size;
        
        public Attachment(Kind kind, string url, Microsoft.UI.Xaml.UIElement view, Windows.Foundation.Size size)
        {
            this.kind = kind;
            this.url = url;
            this.view = view;
            this.size = size;
        }
        
        /// <summary>
        /// Every constant is an expression-bodied property through Units.s, so it is recomputed on
        /// each read rather than stored.
        /// </summary>
        public static class Constants {
            public static double maxHeight => Units.s(280);
            public static double maxWidth => Units.s(280);
            public static double minWidth => Units.s(120);
            public static double minHeight => Units.s(90);
            public static double rowSlack => Units.s(12);
            
            public static double audioWidth => Units.s(260);
            public static double audioHeight => Units.s(64);
        }
        
        /// <summary>
        /// Height of a message's attachment row: zero when empty, audioHeight for a lone audio
        /// attachment, a 60-unit strip for a lone file, the fitted height for a lone image, and
        /// maxHeight for a lone video or any row with more than one item.
        /// </summary>
        public static double attachmentRowHeight(List<string> imageURLs, List<string> attachmentURLs, double tableWidth)
        {
            var total = imageURLs.Count + attachmentURLs.Count;
            if (total == 0)
                return 0;
            // These heights match the sizes fromAudio and fromFile reserve when not stacked, so
            // the row and the card agree.
            if (total == 1 && imageURLs.Count == 0 && AttachmentType.fromURL(attachmentURLs[0]) is AttachmentType.Audio)
                return Constants.audioHeight;
            if (total == 1 && imageURLs.Count == 0 && AttachmentType.fromURL(attachmentURLs[0]) is AttachmentType.File)
                return Units.s(60);
            if (total == 1 && imageURLs.Count == 1)
                return imageHeight(imageURLs[0], tableWidth);
            return Constants.maxHeight;
        }
        
        /// <summary>
        /// Fits the cached image size into a card of loneCardWidth by the slot height. In unscaled
        /// numbers, a 1000x500 image in a 280x280 slot gives scale = min(0.28, 0.56) = 0.28 and
        /// height ceil(140) = 140.
        /// </summary>
        public static double imageHeight(string urlString, double tableWidth)
        {
            var maximumHeight = imageSlotHeight(urlString);
            var size = ImageCache.shared.knownImageSize(urlString);
            // With no cached size, or a zero or negative dimension, the whole slot height is
            // reserved so the row can be laid out before the image loads.
            if (size == null || size.Value.Width <= 0 || size.Value.Height <= 0)
                return maximumHeight;
            var cardWidth = loneCardWidth(tableWidth);
            var scale = Math.Min(cardWidth / size.Value.Width, maximumHeight / size.Value.Height);
            // The minHeight floor keeps very wide images usable: 2800x100 gives scale 0.1 and
            // height 10, raised to 90.
            return Math.Max(Constants.minHeight, Math.Ceiling(size.Value.Height * scale));
        }
        
        /// <summary>
        /// Every lone card gets the constant maxWidth.
        /// </summary>
        public static double loneCardWidth(double tableWidth)
        {
            return Constants.maxWidth;
        }
        
        /// <summary>
        /// Signed-media URLs whose path parameter ends in -browser-proof.jpg get a taller slot: the
        /// larger of maxHeight and min(s(640), maxWidth * 2.2). In unscaled numbers that is
        /// max(280, min(640, 616)) = 616. Every other url gets maxHeight.
        /// </summary>
        static double imageSlotHeight(string urlString)
        {
            if (Uri.TryCreate(urlString, UriKind.Absolute, out var uri))
            {
                if (uri.AbsolutePath.EndsWith("/media/sign"))
                {
                    // ParseQueryString decodes the query; a missing path parameter yields null,
                    // which skips the taller slot.
                    var filePath = System.Web.HttpUtility.ParseQueryString(uri.Query)["path"];
                    if (filePath != null && filePath.EndsWith("-browser-proof.jpg", System.StringComparison.Ordinal))
                    {
                        return Math.Max(Constants.maxHeight, Math.Min(Units.s(640), Constants.maxWidth * 2.2));
                    }
                }
            }            
            return Constants.maxHeight;
        }
        
        /// <summary>
        /// The reserved height comes from imageHeight, so it equals what attachmentRowHeight
        /// reports for a lone image.
        /// </summary>
        public static Attachment from(string imageURL, double tableWidth)
        {
            var view = new AttachmentImageView(imageURL);
            return new Attachment(Kind.image, imageURL, view, new Windows.Foundation.Size(Constants.maxWidth, imageHeight(imageURL, tableWidth)));
        }
        
        /// <summary>
        /// A video always reserves the full maxWidth by maxHeight box; side is only passed on to
        /// the view.
        /// </summary>
        public static Attachment fromVideo(string videoURL, BubblePositionHelper.Side side)
        {
            var view = new AttachmentVideoView(videoURL, side);
            return new Attachment(Kind.video, videoURL, view, new Windows.Foundation.Size(Constants.maxWidth, Constants.maxHeight));
        }
        
        public static Attachment fromAudio(string audioURL, bool stacked)
        {
            // Stacked galleries get the square tile, inline bubbles the compact card. The view is
            // returned unconfigured and receives its Uri later.
            Microsoft.UI.Xaml.UIElement view = stacked ? new AttachmentAudioTileView(audioURL) : new AttachmentAudioCardView(audioURL);
            // configure is marshalled onto the main queue because the completion may run after an
            // asynchronous signing call. If resolveURL never calls back, the view stays
            // unconfigured.
            resolveURL(audioURL, resolved => {                
                DispatchQueue.main.async(() => {
                    (view as AttachmentAudioTileView)?.configure(resolved);
                    (view as AttachmentAudioCardView)?.configure(resolved);
                });
            });
            // Matches the stacked tile box or the audioHeight used by attachmentRowHeight.
            var height = stacked ? Constants.maxHeight : Constants.audioHeight;
            return new Attachment(Kind.audio, audioURL, view, new Windows.Foundation.Size(Constants.maxWidth, height));
        }
        
        public static Attachment fromFile(string fileURL, bool stacked=false)
        {
            var view = new AttachmentFileView(fileURL);
            // The unstacked 60-unit strip is the same height attachmentRowHeight returns for a
            // lone file.
            var size = stacked ? new Windows.Foundation.Size(Constants.maxWidth, Constants.maxHeight) : new Windows.Foundation.Size(Constants.maxWidth, Units.s(60));
            return new Attachment(Kind.file, fileURL, view, size);
        }
        
        /// <summary>
        /// Single entry point: it logs the detected kind and delegates. tableWidth is used only for
        /// images, side only for video, and stacked only for audio and files.
        /// </summary>
        public static Attachment make(string url, BubblePositionHelper.Side side, bool stacked, double tableWidth)
        {                       
             switch (AttachmentType.fromURL(url)) {
                case AttachmentType.Image: {
                    MediaLog.log(MediaLog.Stage.detect, "make " + MediaLog.brief(url) + " -> image");
                    return from(url, tableWidth);
                } case AttachmentType.Video: {
                    MediaLog.log(MediaLog.Stage.detect, "make " + MediaLog.brief(url) + " -> video");
                    return fromVideo(url, side);
                } case AttachmentType.Audio: {
                    MediaLog.log(MediaLog.Stage.detect, "make " + MediaLog.brief(url) + " -> audio");
                    return fromAudio(url, stacked);
                } default: {
                    // The file branch also logs the extracted extension, showing what failed to
                    // classify as media.
                    MediaLog.log(MediaLog.Stage.detect, $"make {MediaLog.brief(url)} -> file (ext={AttachmentKindMitra.extractExtension(url)})");
                    return fromFile(url, stacked);
                }
            }
        }
    
        /// <summary>
        /// Key for a clip that does not depend on signing. For a /media/sign url it returns the
        /// path parameter, for example clips/x.m4a. Any other absolute url reduces to its
        /// AbsolutePath, which drops the host and query, and a string that does not parse is
        /// returned unchanged.
        /// </summary>
        public static string clipIdentity(string urlString)
        {
            if (Uri.TryCreate(urlString, UriKind.Absolute, out var uri) == false)
                return urlString;
            if (uri.AbsolutePath.EndsWith("/media/sign"))
            {
                var filePath = System.Web.HttpUtility.ParseQueryString(uri.Query)["path"];
                if (filePath != null)
                    return filePath;
            }
            return uri.AbsolutePath;
        }

        // Resolves an attachment reference into a fetchable absolute URL, invoking `completion`
        // with the resolved url only when one exists (a device-relative URL with no base resolves
        // to none and the completion is not invoked). A stored production-media reference is
        // signed lazily rather than persisted as a time-limited url; a legacy absolute direct url
        // is used as-is.
        public static void resolveURL(string urlString, Action<Uri> completion)
        {            
            if (Uri.TryCreate(urlString, UriKind.Absolute, out var absolute) == false)
                return;
            if (absolute.AbsolutePath.EndsWith("/media/sign"))
            {
                var filePath = System.Web.HttpUtility.ParseQueryString(absolute.Query)["path"];
                if (filePath != null)
                {
                    // A null signed result skips completion without any error, so callers must
                    // tolerate never being called back.
                    DaltaliaAPI.signMediaURL(filePath, signed => {
                        if (signed != null)
                            completion(signed);
                    });
                    // Returning here keeps the unsigned /media/sign url from also being passed to
                    // completion.
                    return;
                }
            }            
            // A plain absolute url, or a /media/sign url without a path parameter, is passed
            // straight through synchronously.
            completion(absolute);
        }
    }    
}

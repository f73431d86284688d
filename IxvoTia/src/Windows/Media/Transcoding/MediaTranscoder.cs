using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;

namespace Windows.Media.Transcoding
{
    //
    // The class behind MediaTranscoder: a wav profile with an audio track has its source
    // copied to a temporary file for PrepareTranscodeResult; any other profile gets no
    // input file.
    //
    internal sealed class MediaTranscoder
    {
        public async Task<PrepareTranscodeResult> PrepareStreamTranscodeAsync(IRandomAccessStream source,
            IRandomAccessStream destination, MediaEncodingProfile profile)
        {
            // A profile that is not wav, or has no audio track, gets a null input and no temporary
            // file.
            if (profile.container != "wav" || profile.Audio is null)
            {
                return new PrepareTranscodeResult(null, destination, profile);
            }
            // The name is unique under the temp directory. The file is left in place for the
            // result to use.
            var input = Path.Combine(Path.GetTempPath(), "mitra-" + Guid.NewGuid().ToString("N"));
            // The file is closed before the result is made, so its contents are complete.
            await using (var file = File.Create(input))
            {
                await source.AsStreamForRead().CopyToAsync(file);
            }
            return new PrepareTranscodeResult(input, destination, profile);
        }
    }
}

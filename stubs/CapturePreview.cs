// Stand-in for CapturePreview of the MediaCaptureWPF library, which no package registry serves. It starts the
// camera's preview stream, which the low-lag photo capture from VideoPreview reads, through a MediaFrameReader;
// it renders nothing.
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;

namespace MediaCaptureWPF
{
    /// <summary>
    /// Opens and starts a frame reader on the capture's color source, preferring the video-preview
    /// stream, and throws if no color source exists or starting fails.
    /// </summary>
    public class CapturePreview : IDisposable
    {
        private readonly MediaCapture capture;
        private MediaFrameReader frameReader = null;

        public CapturePreview(MediaCapture capture)
        {
            this.capture = capture;
        }

        public async Task StartAsync()
        {
            MediaFrameSource[] colorSources = capture.FrameSources.Values.Where(s => s.Info.SourceKind == MediaFrameSourceKind.Color).ToArray();
            MediaFrameSource source = colorSources.FirstOrDefault(s => s.Info.MediaStreamType == MediaStreamType.VideoPreview) ?? colorSources.FirstOrDefault();
            if (source == null)
                throw new InvalidOperationException("CapturePreview - no color frame source");

            frameReader = await capture.CreateFrameReaderAsync(source);
            MediaFrameReaderStartStatus status = await frameReader.StartAsync();
            if (status != MediaFrameReaderStartStatus.Success)
                throw new InvalidOperationException("CapturePreview - preview start status = " + status);
        }

        public async Task StopAsync()
        {
            if (frameReader != null)
                await frameReader.StopAsync();
        }

        public void Dispose()
        {
            if (frameReader != null)
            {
                frameReader.Dispose();
                frameReader = null;
            }
        }
    }
}

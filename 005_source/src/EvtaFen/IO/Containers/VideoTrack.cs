/*
 * Holds bitrate, dimensions, frame rate, duration and decoder bytes for one video track.
 */
namespace EvtaFen.IO.Containers
{
    public class VideoTrack
    {
        public int Bitrate, Width, Height;
        public double Framerate, Duration;
        public byte[] DecoderData;
        public VideoTrack()
        {                
        }
    }
}

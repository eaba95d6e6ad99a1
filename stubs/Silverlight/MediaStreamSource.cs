// Stand-in of the Silverlight runtime (System.Windows.Media.MediaStreamSource): the base of a plug-in's own media
// pipeline. So far only named (an RTSP SubStream's configuration holds one); its members come with the media sources
// that derive from it.
namespace System.Windows.Media
{
    public abstract class MediaStreamSource
    {
    }
}

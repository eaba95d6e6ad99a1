/*
 * Writes the Sdp string as a null-terminated UTF-8 box payload.
 */
using System.Windows;
namespace H263Codec
{
    internal sealed class SdpSessionFilter : App.Boxes.Box
    {
        public string Sdp;

        public override Containers.BoxWriter Write(Containers.BoxWriter writer)
        {
            Containers.BoxWriter output = new Containers.BoxWriter();
            output.WriteNullTerminatedUtf8(Sdp);
            // The payload goes into the caller's writer first, and then the base box logic runs on
            // the new buffer.
            output.AppendTo(writer);
            return base.Write(output);
        }
    }
}

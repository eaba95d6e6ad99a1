/*
 * Holds a fixed list of content-type names, each tied to a message type, and tells by exact name
 * match whether a given name is in it.
 */
using System.Collections.Generic;
using EvtaFen.Protocols.Streaming.Sdp;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    /// <summary>
    /// The message bodies (Content-Type) the RTSP messages know how to read.
    /// </summary>
    public static class StaticConfiguration
    {
        private static List<ContentTypeDeclaration> contentTypes = new List<ContentTypeDeclaration>()
        {
            new ContentTypeDeclaration("application/sdp", typeof(SDPMessage))
        };

        public static bool ContentTypeExists(string name)
        {
            foreach (ContentTypeDeclaration declaration in contentTypes)
            {
                // String == is case-sensitive, so "Application/SDP" is not found.
                if (declaration.DeclaredName == name)
                    return true;
            }
            return false;
        }
    }
}

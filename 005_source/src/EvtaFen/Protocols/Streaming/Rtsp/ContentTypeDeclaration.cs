/*
 * Pairs a declared content-type name with the .NET Type that goes with it. Both fields are public
 * and can be changed after construction.
 */
using System;

namespace EvtaFen.Protocols.Streaming.Rtsp
{
    public class ContentTypeDeclaration
    {
        public string DeclaredName;
        public Type ClassType;

        public ContentTypeDeclaration(string DeclaredName, Type ClassType)
        {
            this.DeclaredName = DeclaredName;
            this.ClassType = ClassType;
        }
    }
}

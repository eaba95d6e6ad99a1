/*
 * Describes a custom data item by its type and a version number, which defaults to 1.
 */
using System;
using EvtaFen.Utility;  

namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions
{
    public class CustomDataDescription
    {
        public CustomDataType DataType;
        public int Version = 1; 
    } 
}

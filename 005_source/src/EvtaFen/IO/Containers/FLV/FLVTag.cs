/*
 * Parses one FLV tag from a byte buffer, starting at a caller-supplied position and leaving that
 * position wherever parsing stopped, so a caller can step through a file tag by tag. The
 * constructor reads the tag header and then branches on the tag type. Audio and video tags get
 * their payload copied into Data, and for them the position moves past the payload and the
 * trailing 4-byte size field. Script-data tags are walked as nested typed values into ObjectValues
 * through ReadMetaData, ReadObject and ReadObjectProperties. All multi-byte integers are read
 * big-endian by the UI16, UI24 and UI32 helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvtaFen.IO.Containers.FLV
{
    public class FLVTag
    {
        //[Tag]
        //UI8 Reserved     = 0  //2 UB
        //                 = 0  //1 UB
        //UI8 Filter            //1 UB
        //UI8 TagType             //5 UB
        public FLVTagTypes TagType;
        //UI32 DataSize           //24 UB
        public uint DataSize;
        //UI32 Timestamp          //24 UB
        public uint Timestamp;
        //UI8 TimestampExtended   // 8 UB
        public Byte TimestampExtended;
        /// <summary>
        /// Millisecond time with TimestampExtended as the top 8 bits; e.g. Timestamp 0x000100 (256)
        /// and extended 1 give 0x01000100 = 16777472.
        /// </summary>
        public Int32 TimestampComplete;
        public Double TimestampCompleteSeconds;
        //UI32 StreamID = 0       //24 UB
        public uint StreamID;
        /// <summary>
        /// Only the one matching TagType is set; the other stays null.
        /// </summary>
        public FLVAudioTag audioTag;
        public FLVVideoTag videoTag;

        /// <summary>
        /// Holds the payload left after the audio or video header bytes; it is not filled for
        /// script-data tags.
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// Filled only for script-data tags; a repeated name overwrites the earlier entry.
        /// </summary>
        public Dictionary<String, ObjectDataReference> ObjectValues = new Dictionary<string, ObjectDataReference>();

        /// <summary>
        /// index must point at the tag-type byte; the type, size, timestamp, extended timestamp and
        /// stream id take 11 bytes before the body.
        /// </summary>
        public FLVTag(byte[] buffer,ref uint index)
        {
            TagType   = (FLVTagTypes)buffer[index++];
            DataSize  = UI24(buffer, ref index);
            Timestamp = UI24(buffer, ref index);
            TimestampExtended = buffer[index++];
            TimestampComplete = TimestampExtended << 0x18 | (Int32)Timestamp;
            TimestampCompleteSeconds = TimestampComplete / 1000.0;
            StreamID = UI24(buffer, ref index);
            switch (TagType)
            {
                case FLVTagTypes.VideoData:
                    ReadVideoTag(buffer, ref index);
                    // The AVC branch in ReadVideoTag already lowered DataSize by 4, so the total
                    // advance is always the original size plus 4. For AVC that is 1 + 4 + (size -
                    // 4) + 3; otherwise it is 1 + size + 3, which covers the body and the 4-byte
                    // previous-tag-size field.
                    index = index + DataSize; //Skip tag data
                    //To speed up, skip tagsize field
                    index = index + 3;
                    break;

                case FLVTagTypes.ScriptData:
                    // Skips the single byte before the name's 16-bit length.
                    index++;
                    uint strsize = UI16(buffer, ref index);
                    string str = Encoding.UTF8.GetString(buffer, (int)index, (int)strsize);
                    // The index only moves past the name when it matches, so any other name is
                    // re-read by ReadMetaData as if it were a type byte. Script-data tags are not
                    // skipped to their end.
                    if (str == "onMetaData")
                        index = index + strsize; //String size
                    ReadMetaData(buffer, ref index);
                    break;

                case FLVTagTypes.AudioData:
                    ReadAudioTag(buffer, ref index);
                    // ReadAudioTag lowered DataSize by 1 for AAC, so the advance is 1 + 1 + (size
                    // - 1) + 3 = size + 4, the same as for non-AAC.
                    index = index + DataSize; //Skip tag data
                    //To speed up, skip tagsize field
                    index = index + 3;
                    break;
            }
        }

        private void ReadVideoTag(Byte[] Buffer, ref UInt32 index)
        {
            videoTag = new FLVVideoTag();
            // High nibble is the frame type and low nibble the codec; e.g. 0x17 gives frame type 1
            // and format 7.
            videoTag.FrameType = (FLVFrameTypes)((Buffer[index] & 0xF0) >> 4);
            videoTag.Format = (FLVVideoFormats)(Buffer[index] & 0x0F);
            index++;
            if (videoTag.Format == FLVVideoFormats.AVC)
            {
                videoTag.AVC = new AVCVideoPacket();
                videoTag.AVC.AVCType = (AVCPacketType)Buffer[index++];
                videoTag.AVC.CompositionTime = (Int32)UI24(Buffer, ref index);
                // Drops the packet-type byte and the 3-byte composition time from DataSize, so
                // DataSize - 1 below is the bytes left after those 5 header bytes.
                DataSize -= 4;
            }
            Data = new byte[DataSize-1];
            Array.Copy(Buffer, (Int32)index, Data, 0, (Int32)(DataSize - 1));
        }
        private void ReadAudioTag(Byte[] Buffer, ref UInt32 index)
        {
            audioTag = new FLVAudioTag();
            audioTag.Format = (FLVSoundFormats)((Buffer[index] & 0xF0) >> 4);
            // Bits 3–2 give the rate code, bit 1 the sample size and bit 0 the channel mode.
            audioTag.Khz = (KHzValues)((Buffer[index] >> 2) & 0x03);
            audioTag.SampleSize = (SoundSize)((Buffer[index] >> 1) & 0x01);
            audioTag.Channels = (ChannelMode)(Buffer[index] & 0x01);
            index++;
            if (audioTag.Format == FLVSoundFormats.AAC)
            {
                audioTag.AACType = ((AACPacketType)Buffer[index]);
                index++;
                DataSize--;
            }
            Data = new byte[DataSize - 1];
            Array.Copy(Buffer, (Int32)index, Data, 0, (Int32)(DataSize - 1));
        }

        private void ReadMetaData(byte[] buffer, ref uint index)
        {
            ScriptDataValuesTypes type = (ScriptDataValuesTypes)buffer[index++];
            // Anything other than an ECMA array leaves ObjectValues empty, with only the type byte
            // consumed.
            if (type != ScriptDataValuesTypes.SDV_ECMAArray)
                return;

            UI32(buffer, ref index); //Array length, not trusted
            uint maxEntries = 100;
            // Caps the loop at 100 entries however many the buffer holds.
            for (uint entry = 0; entry < maxEntries; entry++)
            {
                uint length = UI16(buffer, ref index);
                // Both the end-marker bytes (zero length, then 9) and index >= DataSize must hold
                // to stop here. index counts from the buffer start, while DataSize is the tag's
                // body size.
                if (length == 0 && buffer[index] == 9 && index >= DataSize)
                {
                    index++;
                    break;
                }
                // Stops when the name would run past the end of the buffer.
                if (length > buffer.Length - index)
                {
                    index++;
                    break;
                }
                string name = Encoding.UTF8.GetString(buffer, (int)index, (int)length);
                index += length;
                ObjectValues[name] = ReadObject(buffer, ref index);
                // Stops once exactly 4 bytes remain in the buffer.
                if (index + 4 == buffer.Length)
                    break;
            }
            // Consumes 4 more bytes whose value is discarded.
            UI32(buffer, ref index);
        }

        private ObjectDataReference ReadObject(byte[] buffer, ref uint index)
        {
            ScriptDataValuesTypes type = (ScriptDataValuesTypes)buffer[index++];
            switch (type)
            {
                case ScriptDataValuesTypes.SDV_Undefinied:
                case ScriptDataValuesTypes.SDV_Null:
                case ScriptDataValuesTypes.SDV_MovieClip:
                case ScriptDataValuesTypes.SDV_Reference:
                    // Returned as null directly, since the ObjectDataReference constructor calls
                    // GetType on its value and would throw on null.
                    return null;
                case ScriptDataValuesTypes.SDV_Number:
                    byte[] Array = new byte[8];
                    System.Array.Copy(buffer, (int)index, Array, 0, 8);
                    // The 8 bytes are stored big-endian; reversing them gives the order
                    // BitConverter reads on a little-endian machine.
                    System.Array.Reverse(Array);
                    double Number = BitConverter.ToDouble(Array, 0);
                    index += 8;
                    return new ObjectDataReference(Number);
                case ScriptDataValuesTypes.SDV_Boolean:
                    bool boolean = buffer[index++] != 0;
                    return new ObjectDataReference(boolean);
                case ScriptDataValuesTypes.SDV_String:
                    uint data = this.UI16(buffer, ref index);
                    string str = Encoding.UTF8.GetString(buffer, (int)index, (int)data);
                    index += data;
                    return new ObjectDataReference(str);
                case ScriptDataValuesTypes.SDV_Object:
                    return this.ReadObjectProperties(buffer, ref index);
                case ScriptDataValuesTypes.SDV_StrictArray:
                    // Each of the count elements is parsed by a recursive ReadObject call, so
                    // elements can be nested objects or arrays.
                    uint count = this.UI32(buffer, ref index);
                    List<ObjectDataReference> objectDataReferenceList = new List<ObjectDataReference>();
                    uint item = 0;
                    while (item < count)
                    {
                        ObjectDataReference objectDataReference = this.ReadObject(buffer, ref index);
                        objectDataReferenceList.Add(objectDataReference);
                        ++item;
                    }
                    return new ObjectDataReference(objectDataReferenceList);
                case ScriptDataValuesTypes.SDV_ECMAArray:
                    // Skips the 4-byte entry count, then reads the entries the same way as an
                    // object's properties.
                    index += 4;
                    return this.ReadObjectProperties(buffer, ref index);
                default:
                    return null;
            }
        }

        private ObjectDataReference ReadObjectProperties(byte[] buffer, ref uint index)
        {
            Dictionary<string, ObjectDataReference> dictionary = new Dictionary<string, ObjectDataReference>();
            while (true)
            {
                uint length = this.UI16(buffer, ref index);
                // A zero-length name followed by byte 9 ends the object; the 9 is consumed before
                // returning.
                if (length == 0 && buffer[index] == 9)
                {
                    ++index;
                    return new ObjectDataReference(dictionary);
                }

                string name = Encoding.UTF8.GetString(buffer, (int)index, (int)length);
                index += length;
                ObjectDataReference value = this.ReadObject(buffer, ref index);
                dictionary[name] = value;
                // Also stops once exactly 4 bytes remain in the buffer, even without an end
                // marker.
                if (index + 4 == buffer.Length)
                    return new ObjectDataReference(dictionary);
            }
        }

        private uint UI16(byte[] buffer, ref uint index)
        {
            // Big-endian: bytes 0x01 0x02 give 0x0102 = 258.
            uint byte1 = (uint)buffer[index++] << 8;
            uint byte2 = buffer[index++];
            uint val = byte1 | byte2;
            return val;
        }

        private uint UI24(byte[] buffer, ref uint index)
        {
            // Big-endian: bytes 0x01 0x02 0x03 give 0x010203 = 66051.
            uint byte1 = (uint)buffer[index++] << 16;
            uint byte2 = (uint)buffer[index++] << 8;
            uint byte3 = buffer[index++];
            uint val = byte1 | byte2 | byte3;
            return val;
        }

        private uint UI32(byte[] buffer, ref uint index)
        {
            // Big-endian: the first byte becomes the top 8 bits of the result.
            uint byte1 = (uint)buffer[index++] << 24;
            uint byte2 = (uint)buffer[index++] << 16;
            uint byte3 = (uint)buffer[index++] << 8;
            uint byte4 = buffer[index++];
            uint val = byte1 | byte2 | byte3 | byte4;
            return val;
        }
    }

    public class FLVVideoTag
    {
        public FLVVideoFormats Format;
        public FLVFrameTypes FrameType;
        public AVCVideoPacket AVC;
    }
        
    /// <summary>
    /// Wraps a parsed script value together with its runtime type. The value is a double, bool,
    /// string, a List of these references, or a Dictionary keyed by property name.
    /// </summary>
    public class ObjectDataReference
    {
        public Object DataValue;
        public Type DataType;
        public ObjectDataReference(Object value)
        {
            this.DataValue = value;
            // GetType throws on null, so the constructor needs a non-null value.
            this.DataType = value.GetType();
        }
    }

}

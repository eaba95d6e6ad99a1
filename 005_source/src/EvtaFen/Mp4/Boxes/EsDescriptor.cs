/*
 * Serializes an elementary stream descriptor: a 16-bit stream id, a flags byte, and then only the
 * optional fields whose flags are set. The base Descriptor wraps the result under ES_DescrTag.
 */
using System;

using App.Boxes;
using App.Metadata.Names;
using Containers;
using Mp4.Types;

namespace Mp4.Boxes
{
    internal sealed class EsDescriptor : Descriptor
    {
        #region Fields

        public UInt16 ES_ID;
        public UInt16 DependsOn_ES_ID;
        public UInt16 OCR_ES_ID;
        public Byte StreamPriority = 0x10;
        public Boolean StreamDependenceFlag;
        public Boolean URLFlag;
        public Boolean OCRStreamFlag;
        public String URLString = StringTable.GetString(289419375);

        #endregion

        #region Constructors

        public EsDescriptor()
            : base(DescriptorTags.ES_DescrTag)
        {
        }

        #endregion Constructors

        #region Methods

        public override BoxWriter WriteDescriptor(BoxWriter parent)
        {
            var data = new BoxWriter();
            data.WriteUInt16(ES_ID);
            // Only the low five bits of StreamPriority are kept, so 0x10 stays 0x10 and 0x25
            // becomes 0x05. SetBit then places the three flags at bits 7, 6 and 5.
            var val = (Byte)(StreamPriority & 0x1f);
            Codec.Dsp.FourCcUtil.SetBit(ref val, 7, StreamDependenceFlag);
            Codec.Dsp.FourCcUtil.SetBit(ref val, 6, URLFlag);
            Codec.Dsp.FourCcUtil.SetBit(ref val, 5, OCRStreamFlag);
            data.WriteByte(val);
            // The optional fields follow in fixed order: dependency id, URL, OCR id. Each one is
            // present only when its flag is set in the byte above.
            if (StreamDependenceFlag)
            {
                data.WriteUInt16(DependsOn_ES_ID);
            }
            if (URLFlag)
            {
                // The URL length is stored in one byte. A zero length writes only that byte.
                var cnt = Codec.Dsp.FourCcUtil.Utf8Length(URLString);
                data.WriteByte((Byte)cnt);
                if (cnt > 0)
                {
                    data.WriteUtf8(URLString);
                }
            }
            if (OCRStreamFlag)
            {
                data.WriteUInt16(OCR_ES_ID);
            }
            data.AppendTo(parent);
            return base.WriteDescriptor(data);
        }

        #endregion Methods
    }
}

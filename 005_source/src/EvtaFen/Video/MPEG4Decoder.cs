/*
 * Wraps a FrameDecoder and a YuvFrameConverter behind the VideoDecoder interface to turn
 * compressed buffers into raw frames. Deringing and deblocking choices made before Init are cached
 * and handed to the decoder when Init creates it; afterwards the properties go straight to the
 * decoder. Init(byte[]) decodes the configuration bytes through a default 176x144 converter to
 * learn the frame size, then rebuilds the converter at that size, while Init() uses the Width and
 * Height already set. Decode feeds bytes to the decoder until a frame is ready and returns it as
 * YV12 or as four bytes per pixel.
 */
using EvtaFen.Interfaces;
using System;
using System.IO;
using App.Sampling.ShadowSync;
using Codec.Dsp;
using NalUnits;

namespace EvtaFen.Video
{
    public class MPEG4Decoder : VideoDecoder
    {
        /// <summary>
        /// These hold the filter settings only until videoDecClass exists.
        /// </summary>
        bool useDering;
        bool useDeblock;

        FrameDecoder videoDecClass = null;
        YuvFrameConverter videoClass = null;

        /// <summary>
        /// MPEG4Decoder
        /// </summary>
        public MPEG4Decoder()
            : base()
        {
            Bootstrap.Initialize();
        }

        /// <summary>
        /// Disables or enables deringing.
        /// </summary>
        public bool Dering
        {
            get 
            {
                // Before Init there is no decoder, so the cached value is returned.
                if (videoDecClass == null)
                    return useDering;

                return videoDecClass.GetDeringSetting();            
            }

            set 
            {
                if (videoDecClass == null)
                    useDering = value;
                else
                    videoDecClass.SetDeringSetting(value);   
            }
        }

        /// <summary>
        /// Disables or enables deblocking.
        /// </summary>
        public bool Deblock
        {
            get
            {
                if (videoDecClass == null)
                    return useDeblock;

                return videoDecClass.GetDeblockSetting();
            }

            set
            {
                if (videoDecClass == null)
                    useDeblock = value;
                else
                    videoDecClass.SetDeblockSetting(value);
            }
        }

        private sbyte[] ToSbyteArray(byte[] Buffer, int dataLength)
        {
            // The runtime allows a byte[] to be cast through object to sbyte[], giving the same
            // array under the signed type with no copy.
            return (sbyte[])(object)Buffer;
        }

        public override bool Init(byte[] config)
        {
            // Create the decoder
            videoDecClass = new FrameDecoder(0, 0);

            videoDecClass.SetDeblockSetting(useDeblock);
            videoDecClass.SetDeringSetting(useDering);

            // Default output size until the stream reports its own
            videoClass = new YuvFrameConverter(176, 144);
            videoClass.outputFormat = OutputFormat;

            // Decode starting data
            Decode(config, config.Length);

            // A zero dimension means the configuration gave no stream size; Width and Height
            // become -1 and Init reports failure.
            if (videoDecClass.width == 0 || videoDecClass.height == 0)
            {
                Width = -1;
                Height = -1;
                return false;
            }
            else
            {
                // Update the properties
                Width = videoDecClass.width;
                Height = videoDecClass.height;

                // Recreated so the converter matches the stream's size instead of the 176x144
                // default.
                videoClass = new YuvFrameConverter(Width, Height);
        
			    videoClass.outputFormat = OutputFormat;

                return true;
            }
        }

        public override bool Init()
        {
            // Relies on Width and Height having been set before this call.
            videoDecClass = new FrameDecoder(Width, Height);
            videoDecClass.SetDeblockSetting(useDeblock);
            videoDecClass.SetDeringSetting(useDering);

            videoClass = new YuvFrameConverter(Width, Height);

            videoClass.outputFormat = OutputFormat;

            return true;
        }

        public override byte[] Decode(System.IO.Stream stream)
        {
            if (stream.Length == 0)
                return null;

            byte[] arByteData = new byte[stream.Length];
            // Only one Read call is made; decoding uses the count actually read, which can be less
            // than the stream length.
            int cBytes = stream.Read(arByteData, 0, arByteData.Length);

            if (cBytes == 0)
                return null;

            return Decode(arByteData, cBytes);
        }

        public override byte[] Decode(byte[] buffer, int dataLength)
        {
            if (buffer == null)
                return null;

            // Get sbyte[] pointer
            sbyte[] pByte = ToSbyteArray(buffer, dataLength);
            // byteLeft is the read offset into the buffer and cBytesLeft the bytes not yet
            // consumed.
            int byteLeft = 0, cBytesLeft = dataLength;
            // Bytes consumed by the last decode call
            int pByteWidth = 0;

            // Decode the frames in this stream
            do
            {
                // Example: with 1000 bytes, a call consuming 400 moves the offset to 400 and
                // leaves 600 for the next pass.
                pByteWidth = videoDecClass.Decode(pByte, byteLeft, cBytesLeft, videoClass);
                if (pByteWidth > 0)
                {
                    // Keep track of data position
                    byteLeft += pByteWidth;
                    cBytesLeft -= pByteWidth;
                }
                // Stops on a non-positive result or once the converter holds a frame (positive row
                // pitch); the loop condition also stops once 3 or fewer bytes remain.
                if (pByteWidth <= 0 || videoClass.GetRowPitch() > 0)
                    break;
            }
            while (cBytesLeft > 3);

            // Data that produced no frame gives null.
            if (videoClass.GetRowPitch() <= 0)
                return null;

            if (OutputFormat == OutputProviderFormat.YV12)
                return videoClass.yuvOutput;
            else
            {
                // 32-bit per pixel, unpack the packed pixels into bytes
                int[] rgbbuffer = videoClass.GetPixels();
                int pos = 0;
                // Sized from Width and Height, four bytes per pixel.
                byte[] frameBuffer = new byte[Width * Height * 4];

                for (int cnt = 0; cnt < rgbbuffer.Length; cnt++)
                {
                    var px = rgbbuffer[cnt];

                    // Each int is split low byte first into bits 0-7, 8-15 and 16-23, with 0xFF as
                    // the fourth byte; bits 24-31 of the source are dropped.
                    frameBuffer[pos++] = (byte)((px >> 0) & 0xFF);
                    frameBuffer[pos++] = (byte)((px >> 8) & 0xFF);
                    frameBuffer[pos++] = (byte)((px >> 16) & 0xFF);
                    frameBuffer[pos++] = 0xFF;
                }

                return frameBuffer;
            }
        }
    }
}

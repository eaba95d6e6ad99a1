/*
 * Decodes H.263 picture data into YV12 or three-byte-per-pixel RGB byte arrays, and also parses a
 * short header variant used when stream_subtype equals IncludeFlvSupport. Decode opens the stream
 * with fixed defaults on first use, wraps each packet in a BitReader and calls DecodeFrame.
 * DecodeFrame finds a picture start code, parses the header with ParsePictureHeader or
 * ParsePictureExtension, uses DecodePicture to learn which frame buffers are too small,
 * reallocates them through ClipToByte, and then runs the base class decoding. The frame to show is
 * left in VideoSeq.vFrame, and the output PictureData error flag tells the converters whether to
 * emit it. State shared across calls lives in VideoSeq and in private fields such as
 * sequenceStarted, pendingBPicture and flushPending, so OpenStream must run before DecodeFrame,
 * and SetupAspectRatio must run before the first picture.
 */
using System;
using App.Compression.Motion;
using App.Metadata.Names;
using H263Codec2;
using MediaCodec.MotionCore;
using Model;
using Text.Tables;

namespace H263Codec
{
    /// <summary>
    /// Gets VideoSeq, BitStream, the sorenson field, Swap and the base DecodePicture from
    /// H263Encoder, since none of them are declared here.
    /// </summary>
    internal sealed class H263Decoder : H263Encoder
    {
        /// <summary>
        /// Copied into EncoderParams.stream_subtype by InitStreamInfo. When it matches
        /// IncludeFlvSupport, SetupAspectRatio and DecodeFrame switch to the short start code and
        /// to ParsePictureHeader.
        /// </summary>
        private int streamSubtype;
        public static int NONE_PICTURE;

        /// <summary>
        /// Created fresh on every Decode call. DecodeFrame reads its timestamp and, before the
        /// sequence starts, stores it as streamInfo.m_pData.
        /// </summary>
        public PictureData InputPicture;
        /// <summary>
        /// Its error flag is set to 1 at the start of DecodeFrame and cleared only when base
        /// decoding succeeds. ConvertToYv12 and ConvertYuvToRgb read it to decide between returning
        /// pixels and returning null.
        /// </summary>
        public PictureData h263_out;

        /// <summary>
        /// Set only by SetupAspectRatio once macroblock and frame buffers exist. Until then, Decode
        /// and DecodeFrame both try to set up the sequence.
        /// </summary>
        private bool sequenceStarted;
        /// <summary>
        /// Set by OpenStream. Decode opens a stream itself when this is false; DecodeFrame and
        /// ResetDecoderState refuse to run without it.
        /// </summary>
        private bool opened;
        /// <summary>
        /// Set after a PB or improved PB picture is decoded without delayed output. The next
        /// DecodeFrame call then skips header parsing and decoding and only clears this flag.
        /// </summary>
        private bool pendingBPicture;
        private EncoderParams streamInfo;
        /// <summary>
        /// Makes B-picture skipping alternate: a B picture is skipped only when this is 0, and the
        /// skip sets it to 1, so the next B picture is decoded and resets it.
        /// </summary>
        private int skipToggle;
        /// <summary>
        /// Nonzero only when delayed output was requested and the short-header mode is off. When
        /// fewer than 3 bytes remain, it makes DecodeFrame move held-back frames into vFrame
        /// instead of returning at once.
        /// </summary>
        private int flushPending;
        /// <summary>
        /// Starts at -1, meaning no timestamp yet. The first non-negative input timestamp latches
        /// here.
        /// </summary>
        private long firstTimestamp;
        private long timeBase;
        /// <summary>
        /// Time step added to currentTimestamp when an input carries no timestamp. A value of 0
        /// switches DecodeFrame to its other timestamp branches.
        /// </summary>
        private long frameDuration;
        private long currentTimestamp;
        /// <summary>
        /// Count of B pictures still to be dropped; each skipped B picture decrements it and
        /// increments skippedFrames.
        /// </summary>
        private int framesToSkip;
        private int skippedFrames;

        /// <summary>
        /// Compared with stream_subtype to select the short picture header and the 21-bit start
        /// code.
        /// </summary>
        public int IncludeFlvSupport = 9;

        /// <summary>
        /// Equal to H263_STATUS_OK, so results of the parsing methods can be compared directly
        /// against it.
        /// </summary>
        private int resultOk = 1;
        /* return values */
        private int errorNotOpened = -998;
        /// <summary>
        /// Returned by DecodeFrame when no base-layer frame is produced: a skipped B picture, an
        /// enhancement-layer picture, or a delayed frame not yet available.
        /// </summary>
        private int resultPictureSkipped = -996;
        private int errorNullArgument = -995;
        private int errorSequenceHeader = -899;
        private int errorNoStartCode = -897;
        private int errorNoMemory = -883;
        private int errorException = -882;

        /// <summary>
        /// Chooses the converter used by Decode. Any value other than YV12 or RGB24 makes Decode
        /// return null after decoding.
        /// </summary>
        public EvtaFen.Video.OutputProviderFormat outputFormat = EvtaFen.Video.OutputProviderFormat.YV12;

        /// <summary>
        /// Leaves the stream unopened, so the first Decode call opens it with defaults.
        /// </summary>
        public H263Decoder()
        {
            sequenceStarted = opened = false;
        }

        /// <summary>
        /// Bit mask tested in streamInfo.lFlags. When set, frames are held back and shown later,
        /// and vFrame is not chosen right after decoding.
        /// </summary>
        private static int delayedOutputFlag = 4;

        public static int I_PICTURE = 1;
        public static int P_PICTURE = 2;
        public static int B_PICTURE = 3;
        public static int D_PICTURE = 4;

        /// <summary>
        /// Status values returned by the parsing methods. Parse errors normally surface as
        /// exceptions from ThrowError before H263_STATUS_PARSE_ERROR can be returned.
        /// </summary>
        public static int H263_STATUS_OK = 1;
        public static int H263_STATUS_NO_MEM = -1;
        public static int H263_STATUS_FILE_ERROR = -2;
        public static int H263_STATUS_NOTSUPPORT = -3;
        public static int H263_STATUS_PARSE_ERROR = -4;
        public static int H263_STATUS_ERROR = -5;

        /// <summary>
        /// Decodes one packet and returns its picture, or null when there is nothing to show, when
        /// the picture failed, or when the output format is unsupported. The first call sizes the
        /// bitstream buffer to that packet's length.
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            // Opening with InitStreamInfo defaults assumes 176x144 until headers say otherwise.
            // Later packet sizes do not change the buffer size chosen here.
            if (!opened)
            {
                EncoderParams streamParams = new EncoderParams();
                this.InitStreamInfo(streamParams, data.GetLength(0));
                this.OpenStream(streamParams);
            }

            // A new reader per packet means each call must hold whole pictures. Any partial data
            // from the previous packet is dropped.
            BitStream = new BitReader(data);
            if (!sequenceStarted)
            {
                // Performs the one-time allocation and aspect ratio setup. Because it sets
                // sequenceStarted, DecodeFrame then skips its own setup branch.
                SetupAspectRatio();
            }

            InputPicture = new PictureData();
            h263_out = new PictureData();

            // SetupAspectRatio marks the stored PictureData with isInit = 1. The stored object is
            // replaced by this call's input only while that mark is absent.
            if (streamInfo.m_pData.isInit == 0)
            {
                streamInfo.m_pData = InputPicture;
            }

            this.DecodeFrame(InputPicture, h263_out);

            if (outputFormat == EvtaFen.Video.OutputProviderFormat.YV12)
            {
                return ConvertToYv12();
            }
            if (outputFormat == EvtaFen.Video.OutputProviderFormat.RGB24)
            {
                return this.ConvertYuvToRgb();
            }
            return null;
        }

        /// <summary>
        /// Copies the visible part of vFrame into a tightly packed buffer: the full Y plane, then
        /// Cr, then Cb, each chroma plane at half width and half height.
        /// </summary>
        private byte[] ConvertToYv12()
        {
            // On a failed or skipped picture, calls Swap on cFrame and rFrame and returns no
            // image.
            if (h263_out.GetErrorFlag() == 1)
            {
                this.Swap<Picture>(ref VideoSeq.cFrame, ref VideoSeq.rFrame);
                return null;
            }

            // Reads from the prediction offsets, so the border around each plane is left out and
            // only Width x Height luma samples are copied.
            Picture frame = VideoSeq.vFrame;
            int width = frame.Width;
            int height = frame.Height;
            int strideY = frame.StepY;
            int strideC = frame.StepCb;

            byte[] planeY = frame.AnchorY;
            byte[] planeCb = frame.AnchorCb;
            byte[] planeCr = frame.AnchorCr;
            int posY = frame.PredOffsetY;
            int posCb = frame.PredOffsetCb;
            int posCr = frame.PredOffsetCr;

            // For 176x144 this is 38016 bytes: 25344 for Y and 6336 for each chroma plane.
            byte[] output = new byte[width * height * 3 / 2];

            int outY = 0;
            // For 176x144, Cr starts at 25344 and Cb at 25344 + 6336 = 31680, which gives the YV12
            // order of V before U.
            int outCr = width * height;
            int outCb = outCr + (width * height) / 4;
            int row = 0;

            // Each pass handles two luma rows and one chroma row, so it assumes even Width and
            // Height. Source positions advance by the plane stride, which includes the border, and
            // destination positions advance by the visible width.
            while (row < height)
            {
                Array.Copy(planeY, posY, output, outY, width);
                posY += strideY;
                outY += width;
                Array.Copy(planeY, posY, output, outY, width);
                posY += strideY;
                outY += width;
                Array.Copy(planeCr, posCr, output, outCr, width / 2);
                posCr += strideC;
                outCr += width / 2;
                Array.Copy(planeCb, posCb, output, outCb, width / 2);
                posCb += strideC;
                outCb += width / 2;

                row += 2;
            }

            return output;
        }

        /// <summary>
        /// Converts vFrame to three bytes per pixel in fixed point, processing 2x2 luma blocks that
        /// share one Cb/Cr pair. The bytes are written with the Cb term first and the Cr term last,
        /// so the order is B, G, R.
        /// </summary>
        internal byte[] ConvertYuvToRgb()
        {
            // Same failure handling as ConvertToYv12: calls Swap on cFrame and rFrame and returns
            // null.
            if (h263_out.GetErrorFlag() == 1)
            {
                this.Swap<Picture>(ref VideoSeq.cFrame, ref VideoSeq.rFrame);
                return null;
            }

            Picture frame = VideoSeq.vFrame;
            int strideY = frame.StepY;
            int strideC = frame.StepCb;
            int width = frame.Width;
            int height = frame.Height;

            int rowBytes = 3 * width;
            // After the inner loop has advanced posY by width, this skips the rest of the current
            // row and all of the next one, because that row was already read through posY +
            // strideY. For example, with StepY 208 and width 176 it adds 240.
            int skipY = 2 * strideY - width;
            int skipC = strideC - (width >> 1);
            int outFirst = 0;
            // Two write cursors fill an even output row and the following odd row together; this
            // one starts one full output row (3 * width bytes) ahead.
            int outSecond = 3 * width;
            int posY = frame.PredOffsetY;
            int posCb = frame.PredOffsetCb;
            int posCr = frame.PredOffsetCr;
            byte[] planeY = frame.AnchorY;
            byte[] planeCb = frame.AnchorCb;
            byte[] planeCr = frame.AnchorCr;
            byte[] rgb = new byte[width * height * 3];
            int luma;
            for (int row = 0; row < height; row += 2)
            {
                for (int col = 0; col < width; col += 2)
                {
                    // Both chroma samples are centred on zero. The & 0xff keeps byte values in
                    // 0..255 before the subtraction.
                    int cr = (planeCr[posCr] & 0xff) - 128;
                    int cb = (planeCb[posCb] & 0xff) - 128;
                    // The coefficients are 16.16 fixed point: 13954/65536 ≈ 0.213 and 34903/65536
                    // ≈ 0.533 form the green correction; below, 117504/65536 ≈ 1.793 scales Cr and
                    // 138452/65536 ≈ 2.113 scales Cb.
                    int green = (cb * 13954 + cr * 34903) >> 16;
                    cr = (cr * 117504) >> 16;
                    cb = (cb * 138452) >> 16;
                    // Luma is offset by 16 and scaled by 76309/65536 ≈ 1.164. For example, Y = 235
                    // gives (219 * 76309) >> 16 = 254.
                    luma = (((planeY[posY] & 0xff) - 16) * 76309) >> 16;
                    // ClipToByte keeps each channel within a byte, so bright luma combined with
                    // strong chroma cannot wrap around.
                    rgb[outFirst++] = (byte)MotionCompensator.ClipToByte(luma + cb);
                    rgb[outFirst++] = (byte)MotionCompensator.ClipToByte(luma - green);
                    rgb[outFirst++] = (byte)MotionCompensator.ClipToByte(luma + cr);
                    luma = (((planeY[posY + 1] & 0xff) - 16) * 76309) >> 16;
                    rgb[outFirst++] = (byte)MotionCompensator.ClipToByte(luma + cb);
                    rgb[outFirst++] = (byte)MotionCompensator.ClipToByte(luma - green);
                    rgb[outFirst++] = (byte)MotionCompensator.ClipToByte(luma + cr);
                    luma = (((planeY[posY + strideY] & 0xff) - 16) * 76309) >> 16;
                    rgb[outSecond++] = (byte)MotionCompensator.ClipToByte(luma + cb);
                    rgb[outSecond++] = (byte)MotionCompensator.ClipToByte(luma - green);
                    rgb[outSecond++] = (byte)MotionCompensator.ClipToByte(luma + cr);
                    luma = (((planeY[posY + strideY + 1] & 0xff) - 16) * 76309) >> 16;
                    rgb[outSecond++] = (byte)MotionCompensator.ClipToByte(luma + cb);
                    rgb[outSecond++] = (byte)MotionCompensator.ClipToByte(luma - green);
                    rgb[outSecond++] = (byte)MotionCompensator.ClipToByte(luma + cr);
                    posY += 2;
                    posCb += 1;
                    posCr += 1;
                }
                // Each cursor has just finished one output row, so skipping another row jumps over
                // the row written by the other cursor.
                outFirst += rowBytes;
                outSecond += rowBytes;
                posY += skipY;
                posCb += skipC;
                posCr += skipC;
            }
            return rgb;
        }

        /// <summary>
        /// Fills decoding parameters with fixed defaults for QCIF at 30 fps. The bitstream buffer
        /// is sized from the first packet.
        /// </summary>
        public void InitStreamInfo(EncoderParams streamParams, int bufferSize)
        {
            streamParams.advIntra = 0;
            streamParams.advPred = 0;

            // Assigned again below as 0; the later value is the one kept.
            streamParams.BitRate = 400000; // 400 Kbps

            streamParams.bsBuffSize = bufferSize;
            streamParams.bsBuffer = new byte[streamParams.bsBuffSize];

            streamParams.calcPSNR = 0;
            streamParams.deblockFilt = 0;
            streamParams.FrameSkip = 1;
            streamParams.GOBheaders = 0;
            streamParams.Height = 144;
            streamParams.Width = 176;
            streamParams.IPicdist = 10;
            streamParams.MEaccuracy = 2;
            streamParams.MEalgorithm = 1;
            streamParams.modQuant = 0;
            streamParams.PAR_height = 11;
            streamParams.PAR_width = 12;
            streamParams.PPicdist = 1;
            streamParams.PPicsearchHeight = 15;
            streamParams.PPicsearchWidth = 15;
            streamParams.quantBPic = 9;
            streamParams.quantIPic = 7;
            streamParams.quantPPic = 7;
            streamParams.RateControl = 0;
            streamParams.SceneChangeThreshold = 50;
            streamParams.TimeIncrement = 1001;
            streamParams.TimeResolution = 30000;
            streamParams.UMV = 2;

            streamParams.BitRate = 0;
            // A 1:1 placeholder; SetupAspectRatio replaces it from the parsed PAR code.
            streamParams.aspect_ratio_width = 1;
            streamParams.aspect_ratio_height = 1;
            streamParams.framerate = 30; // fps
            streamParams.duration = 0;
            streamParams.interlace_type = 0;
            streamParams.stream_type = 0;
            // Copies the subtype that decides which header parser and start code length are used.
            streamParams.stream_subtype = streamSubtype;
            streamParams.streamPID = 0;
        }

        /// <summary>
        /// Stores the parameters, builds a new VideoSequence at the given size, resets timing and
        /// skip state, and allocates plane storage for the frames. Any exception becomes
        /// errorException.
        /// </summary>
        public int OpenStream(EncoderParams streamParams)
        {
            int result = resultOk;
            try
            {
                this.streamInfo = streamParams;
                streamParams.m_pData = new PictureData();
                VideoSeq = new VideoSequence(streamParams.Width, streamParams.Height);
                // Only taken when no frame rate was supplied. InitStreamInfo sets 30, so Decode's
                // automatic open does not reach it.
                if (streamParams.framerate <= 0)
                {
                    int interval;
                    if (VideoSeq.VideoPicture.ClockDivisor != 0)
                    {
                        // The picture clock interval is divisor * (1000 + conversion code). For
                        // example, divisor 1 and code 1 give 1001, and a resolution of 30000 would
                        // then yield 30000 / 1001 = 29 in integer division.
                        interval = VideoSeq.VideoPicture.ClockDivisor * (1000 + VideoSeq.VideoPicture.ClockConversionCode);
                    }
                    else
                    {
                        interval = H263Encoder.H263_DEFAULT_FRAME_INTERVAL;
                    }

                    streamInfo.framerate = VideoSeq.picture_time_increment_resolution / (long)interval;
                }

                VideoSeq.VideoPicture.width = streamParams.Width;
                VideoSeq.VideoPicture.Height = streamParams.Height;

                timeBase = 0;
                // -1 marks that no input timestamp has been seen yet.
                firstTimestamp = -1;
                currentTimestamp = 0;
                frameDuration = streamParams.framerate > 0 ? 1L / streamParams.framerate : 0L;

                framesToSkip = skippedFrames = skipToggle = 0;

                this.streamInfo = streamParams;
                // Forces SetupAspectRatio to run again before the next picture, because the
                // sequence was rebuilt.
                this.sequenceStarted = false;
                this.opened = true;

                // Needs VideoSeq's frames, which the new VideoSequence above provides.
                AllocateAllFrames();
            }
            catch (Exception)
            {
                result = errorException;
            }
            return result;
        }

        /// <summary>
        /// Decodes at most one picture from BitStream into VideoSeq and picks the frame to show.
        /// The return value reports status, while output's error flag reports whether a displayable
        /// picture exists; a parse failure returns resultOk with the flag still set to 1.
        /// </summary>
        public int DecodeFrame(PictureData input, PictureData output)
        {
            int flag = resultOk;

            if (output != null)
            {
                // Starting pessimistic means every early exit leaves the output marked as failed
                // unless base decoding later succeeds.
                output.SetErrorFlag(1);
            }
            if (opened == false)
            {
                return errorNotOpened;
            }
            if (output == null)
            {
                return errorNullArgument;
            }
            if (BitStream.GetBytesLeft() != 0)
            {
                // Realigns the reader to a byte boundary before scanning for a start code.
                BitStream.SetBitsLeft(8);
            }
            if (sequenceStarted == false)
            {
                if (input == null)
                {
                    return errorNullArgument;
                }
                try
                {
                    // On the first picture, this call's input is used as the stored PictureData
                    // before setup.
                    streamInfo.m_pData = input;
                    flag = SetupAspectRatio();
                    if (flag != resultOk)
                    {
                        return errorSequenceHeader;
                    }
                }
                catch (Exception)
                {
                    return errorSequenceHeader;
                }
            }
            long timestamp;
            int allocationFlags;
            try
            {
                // The loop body always leaves through break or return on its first pass; break
                // acts as a jump to the timestamp handling after the loop.
                while (true)
                {
                    // With fewer than 3 bytes no start code can be found. Without a pending flush
                    // the call returns with nothing decoded; with one, held-back P, then B, then
                    // current frames are shown one per call.
                    if (BitStream.GetBytesLeft() < 3)
                    {
                        if (flushPending == 0)
                        {
                            return H263_STATUS_OK;
                        }

                        if (VideoSeq.Ppics_to_show > 0)
                        {
                            VideoSeq.vFrame = VideoSeq.rFrame;
                            VideoSeq.PicIndex++;
                            VideoSeq.Ppics_to_show = 0;
                            // Only one held frame is released per call, so a later call can still
                            // release the B frame.
                            break;
                        }
                        if (VideoSeq.Bpics_to_show > 0)
                        {
                            VideoSeq.vFrame = VideoSeq.nFrame;
                            VideoSeq.PicIndex++;
                            VideoSeq.Bpics_to_show = 0;
                            break;
                        }
                        VideoSeq.vFrame = VideoSeq.cFrame;
                        flushPending = 0;
                        break;
                    }
                    // Headers are parsed only when no P picture is waiting and the second half of
                    // a PB picture is not pending.
                    if (VideoSeq.Ppics_to_show < 1 && pendingBPicture == false)
                    {
                        // When no start code is found the reader is parked near the end, so the
                        // next call takes the fewer-than-3-bytes branch.
                        if (this.SyncToPictureStart() == 0)
                        {
                            flag = errorNoStartCode;
                            output.SetErrorFlag(1);
                            break;
                        }
                        if (streamInfo.stream_subtype == IncludeFlvSupport)
                        {
                            if (this.ParsePictureHeader() != resultOk)
                            {
                                flag = resultOk;
                                output.SetErrorFlag(1);
                                break;
                            }
                        }
                        else
                        {
                            if (ParsePictureExtension() != resultOk)
                            {
                                flag = resultOk;
                                output.SetErrorFlag(1);
                                break;
                            }
                        }

                        // Drops every other B picture while framesToSkip is positive. For example,
                        // with 2 left, B1 is skipped, B2 decoded, B3 skipped, B4 decoded.
                        if (VideoSeq.VideoPicture.picture_coding_type == PictureType.BPicture)
                        {
                            if (0 < framesToSkip && skipToggle == 0)
                            {
                                framesToSkip--;
                                skippedFrames++;
                                skipToggle = 1;
                                flag = resultPictureSkipped;
                                break;
                            }
                            skipToggle = 0;
                        }
                        // Returns a bit mask of buffers that are too small for this picture, or a
                        // negative value for an unsupported type or a missing layer.
                        allocationFlags = this.DecodePicture();
                        if (allocationFlags < 0)
                        {
                            output.SetErrorFlag(1);
                            flag = resultOk;
                            break;
                        }

                        if (allocationFlags != 0)
                        {
                            // ClipToByte reallocates the buffers named by each set bit; any
                            // non-resultOk result stops the picture.
                            flag = this.ClipToByte(allocationFlags);
                            if (flag != resultOk)
                            {
                                output.SetErrorFlag(1);
                                break;
                            }
                        }

                        if (VideoSeq.VideoPicture.EnhancementLayerNumber > 1)
                        {
                            // Shifting by 4 maps the layer bits 16/32/64/128 onto 1/2/4/8, so
                            // CopyLayerRefs can skip frames that ClipToByte just reallocated.
                            this.CopyLayerRefs(VideoSeq.VideoPicture.EnhancementLayerNumber, VideoSeq.VideoPicture.ref_layer_num, allocationFlags >> 4);
                        }
                    }
                    if (pendingBPicture == false)
                    {
                        // Base class decoding of the parsed picture; its result decides the output
                        // error flag.
                        if (base.DecodePicture() != resultOk)
                        {
                            output.SetErrorFlag(1);
                        }
                        else
                        {
                            output.SetErrorFlag(0);
                        }

                        // Without delayed output, frame counters are cleared and a PB or improved
                        // PB picture sets pendingBPicture for the next call.
                        if ((streamInfo.lFlags & delayedOutputFlag) == 0)
                        {
                            VideoSeq.Ppics_to_show = 0;
                            VideoSeq.Bpics_to_show = 0;

                            pendingBPicture = (VideoSeq.VideoPicture.picture_coding_type == PictureType.PbPicture
                                || (VideoSeq.VideoPicture.picture_coding_type == PictureType.IPbPicture));
                        }
                    }
                    else
                    {
                        pendingBPicture = false;
                    }

                    // Enhancement-layer pictures advance their own layer's index, release their
                    // Mid buffers and never become the base-layer output.
                    if (VideoSeq.VideoPicture.EnhancementLayerNumber > 1)
                    {
                        VideoSeq.enhLayers[VideoSeq.VideoPicture.EnhancementLayerNumber - 2].picIndex++;
                        this.ReleaseLayerMids(VideoSeq.VideoPicture.EnhancementLayerNumber, VideoSeq.VideoPicture.ref_layer_num);
                        flag = resultPictureSkipped;
                        break;
                    }

                    VideoSeq.PicIndex++;

                    // In delayed mode, vFrame is filled later by the flush branch; until then
                    // there is nothing to show.
                    if ((streamInfo.lFlags & delayedOutputFlag) != 0 && VideoSeq.vFrame == null)
                    {
                        flag = resultPictureSkipped;
                        break;
                    }

                    if ((streamInfo.lFlags & delayedOutputFlag) == 0)
                    {
                        if (output.GetErrorFlag() == 0)
                        {
                            // B pictures and the B half of PB pictures are reconstructed into
                            // nFrame; other pictures end in cFrame.
                            if (pendingBPicture || (VideoSeq.VideoPicture.picture_coding_type == PictureType.BPicture))
                            {
                                VideoSeq.vFrame = VideoSeq.nFrame;
                            }
                            else
                            {
                                VideoSeq.vFrame = VideoSeq.cFrame;
                            }
                        }
                    }
                    break;
                }
            }
            catch (Exception)
            {
                flag = errorException;
                output.SetErrorFlag(1);
            }
            // Keeps the first non-negative input timestamp as the stream origin.
            if (input != null && input.GetTimestamp() >= 0 && firstTimestamp < 0)
            {
                firstTimestamp = input.GetTimestamp();
            }
            if (frameDuration > 0)
            {
                // In delayed mode, the reported timestamp is the value from before this input,
                // matching the frame shown one step late.
                if ((streamInfo.lFlags & delayedOutputFlag) != 0)
                {
                    timestamp = currentTimestamp;
                }
                if (input != null)
                {
                    // A negative input timestamp means none was given, so the running value
                    // advances by frameDuration instead.
                    if (input.GetTimestamp() >= 0)
                    {
                        currentTimestamp = input.GetTimestamp();
                    }
                    else
                    {
                        currentTimestamp += frameDuration;
                    }
                }
                if ((streamInfo.lFlags & delayedOutputFlag) == 0)
                {
                    timestamp = currentTimestamp;
                }
            }
            else if (input != null && input.GetTimestamp() >= 0)
            {
                timestamp = input.GetTimestamp();
            }
            else
            {
                if (VideoSeq.vFrame != null)
                {
                    // Without an input timestamp, the frame's Time is converted by dividing by
                    // picture_time_increment_resolution and shifted by firstTimestamp when one is
                    // known.
                    timestamp = VideoSeq.vFrame.Time / VideoSeq.picture_time_increment_resolution;
                }
                else
                {
                    timestamp = 0;
                }
                if (firstTimestamp > 0)
                {
                    timestamp += firstTimestamp;
                }
            }

            return flag;
        }

        /// <summary>
        /// Compares the macroblock grid needed for the parsed picture with the grids each relevant
        /// frame was sized for, and returns a bit mask for ClipToByte. 256 means MBinfo is too
        /// small; 1, 2, 4 and 8 mean rFrame, nFrame, bFrame and aFrame; 16, 32, 64 and 128 mean the
        /// enhancement layer's r, n, c and a frames; 240 means the layer does not exist yet.
        /// </summary>
        public int DecodePicture()
        {
            int available;
            Picture frame;
            Picture reference;
            int frameFlag;
            FrameSet layer;
            int warpChanged;
            PictureHeader picture = VideoSeq.VideoPicture;
            int mbPerRow = picture.MacroBlockPerRow;
            int mbPerCol = picture.MacroBlockPerCol;
            // Counts macroblocks including a border of H263_NUM_EXT_MB on each side. For example,
            // with a one-macroblock border a 22x18 CIF grid needs 24 * 20 = 480.
            int needed = (mbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (mbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
            int result = 0;
            warpChanged = 0;
            // Cleared on every call, so it reflects only the current picture.
            picture.ImplicitResample = 0;

            if (picture.MacroBlockPerRow * picture.MacroBlockPerCol > VideoSeq.num_of_MBs)
            {
                result |= 256;
            }

            switch (picture.picture_coding_type)
            {
                case PictureType.IPicture:
                    frame = VideoSeq.rFrame;
                    available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                    if (needed > available)
                    {
                        result |= 1;
                    }
                    break;
                case PictureType.PPicture:
                    frame = VideoSeq.rFrame;
                    available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                    if (needed > available)
                    {
                        result |= 1;
                    }

                    // Without explicit reference picture resampling, a size change against cFrame
                    // still needs a resampled reference, so resampling is implied.
                    if (picture.Modes.resample == 0
                        && (picture.width != VideoSeq.cFrame.Width || picture.Height != VideoSeq.cFrame.Height))
                    {
                        picture.ImplicitResample = 1;
                    }

                    // P pictures keep their resampled reference in bFrame, hence bit 4 here.
                    if (picture.Modes.resample != 0 || picture.ImplicitResample != 0)
                    {
                        frame = VideoSeq.bFrame;
                        available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                        if (needed > available)
                        {
                            result |= 4;
                        }
                    }
                    break;
                case PictureType.IPbPicture:
                case PictureType.PbPicture:
                    frame = VideoSeq.rFrame;
                    available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                    if (needed > available)
                    {
                        result |= 1;
                    }

                    // The B half goes into bFrame while a B picture is waiting to be shown, and
                    // into nFrame otherwise; frameFlag carries the matching bit.
                    if (VideoSeq.Bpics_to_show > 0)
                    {
                        frame = VideoSeq.bFrame;
                        frameFlag = 4;
                    }
                    else
                    {
                        frame = VideoSeq.nFrame;
                        frameFlag = 2;
                    }
                    available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                    if (needed > available)
                    {
                        result |= frameFlag;
                    }

                    if (picture.Modes.resample == 0
                        && (picture.width != VideoSeq.cFrame.Width || picture.Height != VideoSeq.cFrame.Height))
                    {
                        picture.ImplicitResample = 1;
                    }

                    // PB pictures keep their resampled reference in aFrame, hence bit 8.
                    if (picture.Modes.resample != 0 || picture.ImplicitResample != 0)
                    {
                        frame = VideoSeq.aFrame;
                        available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                        if (needed > available)
                        {
                            result |= 8;
                        }
                    }
                    break;
                case PictureType.BPicture:
                    // Layer 1 B pictures use the base frames; higher layers use the FrameSet at
                    // index EnhancementLayerNumber - 2.
                    if (picture.EnhancementLayerNumber == 1)
                    {
                        if (VideoSeq.Bpics_to_show > 0)
                        {
                            frame = VideoSeq.bFrame;
                            frameFlag = 4;
                        }
                        else
                        {
                            frame = VideoSeq.nFrame;
                            frameFlag = 2;
                        }
                        available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                        if (needed > available)
                        {
                            result |= frameFlag;
                        }
                    }
                    else
                    {
                        layer = VideoSeq.enhLayers[picture.EnhancementLayerNumber - 2];
                        if (layer != null)
                        {
                            frame = layer.n_Frame;
                            available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                            if (needed > available)
                            {
                                result |= 32;
                            }
                        }
                        else
                        {
                            // Requests all four layer frames, which also makes ClipToByte create
                            // the FrameSet.
                            result |= 240;
                        }
                    }

                    // A B picture predicts from cFrame of the base layer, or from cFrame of the
                    // referenced enhancement layer.
                    if (picture.EnhancementLayerNumber == 1 || picture.ref_layer_num == 1)
                    {
                        reference = VideoSeq.cFrame;
                    }
                    else
                    {
                        reference = VideoSeq.enhLayers[picture.ref_layer_num - 2].c_Frame;
                    }

                    // An implied resample uses warp mode 3 with all four warp vectors zeroed, so
                    // the reference is only scaled to the new size.
                    if (picture.Modes.resample == 0
                        && (picture.width != reference.Width || picture.Height != reference.Height))
                    {
                        picture.ImplicitResample = 1;
                        picture.wda = 3;
                        picture.FillMode = 3;
                        picture.warpParams = new MotionVector[4];
                        ClearVectors(picture.warpParams);
                    }

                    if (picture.Modes.resample != 0 || picture.ImplicitResample != 0)
                    {
                        // The resampled buffer is checked only when DetectWarpChange reports a
                        // change through warpChanged.
                        this.DetectWarpChange(ref warpChanged, VideoSeq, picture);
                        if (warpChanged != 0)
                        {
                            if (picture.EnhancementLayerNumber == 1)
                            {
                                frame = VideoSeq.aFrame;
                                frameFlag = 8;
                            }
                            else
                            {
                                frame = VideoSeq.enhLayers[picture.EnhancementLayerNumber - 2].a_Frame;
                                frameFlag = 128;
                            }
                            available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                            if (needed > available)
                            {
                                result |= frameFlag;
                            }
                        }
                    }
                    break;
                case PictureType.EiPicture:
                    layer = VideoSeq.enhLayers[picture.EnhancementLayerNumber - 2];
                    if (layer != null)
                    {
                        frame = layer.r_Frame;
                        available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                        if (needed > available)
                        {
                            result |= 16;
                        }
                    }
                    else
                    {
                        result |= 240;
                    }
                    break;
                case PictureType.EpPicture:
                    layer = VideoSeq.enhLayers[picture.EnhancementLayerNumber - 2];
                    if (layer == null)
                    {
                        // EP pictures cannot be decoded without an existing layer, so this returns
                        // a failure instead of requesting allocation.
                        return -1;
                    }
                    frame = layer.r_Frame;
                    available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                    if (needed > available)
                    {
                        result |= 16;
                    }

                    if (picture.Modes.resample == 0
                        && (picture.width != layer.c_Frame.Width || picture.Height != layer.c_Frame.Height))
                    {
                        picture.ImplicitResample = 1;
                    }

                    if (picture.Modes.resample != 0 || picture.ImplicitResample != 0)
                    {
                        frame = layer.a_Frame;
                        available = (frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB) * (frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB);
                        if (needed > available)
                        {
                            result |= 128;
                        }
                    }
                    break;
                default:
                    return -1;
            }

            return result;
        }

        /// <summary>
        /// Scans bytes from the current position, minus 8 when possible, for a picture start code:
        /// two zero bytes followed by a byte whose masked top bits equal 0x80. On a match it marks
        /// the position, consumes the 21- or 22-bit code and returns 1; otherwise it returns 0.
        /// </summary>
        public int ParsePictureStart()
        {
            int length = BitStream.GetLength();
            byte[] data = BitStream.bitstream;
            // Steps back so that a start code partly consumed by an earlier read can still be
            // found.
            if (BitStream.GetPosition() > 7)
            {
                BitStream.Seek(BitStream.GetPosition() - 8);
            }

            byte mask;
            // Mask 248 checks the top five bits for the 21-bit short-header code; mask 252 checks
            // six bits for the 22-bit code.
            if (sorenson != 0)
            {
                mask = 248;
            }
            else
            {
                mask = 252;
            }
            int position = BitStream.GetPosition();

            // Stops 3 bytes before the end so that data[position + 2] always stays in range.
            while (position < length - 3)
            {
                if (data[position] == 0 && data[position + 1] == 0 && (data[position + 2] & mask) == 128)
                {
                    BitStream.SetPosition(position);
                    BitStream.Seek(position);
                    BitStream.SetMark(BitStream.GetPosition());
                    if (sorenson != 0)
                    {
                        BitStream.FlushBits(21);
                    }
                    else
                    {
                        BitStream.FlushBits(22);
                    }
                    return 1;
                }
                position++;
            }
            return 0;
        }

        /// <summary>
        /// Moves to the next byte boundary if the reader is mid-byte, then searches. On failure it
        /// seeks to 3 bytes from the end so that DecodeFrame's length check ends the next attempt.
        /// </summary>
        private int SyncToPictureStart()
        {
            if (BitStream.GetBitsInByte() != 8)
            {
                BitStream.Seek(BitStream.GetPosition() + 1);
                BitStream.SetBitsLeft(8);
            }
            if (this.ParsePictureStart() != 0)
            {
                return 1;
            }
            BitStream.Seek(BitStream.GetLength() - 3);
            return 0;
        }

        /// <summary>
        /// Parse errors are raised as exceptions; DecodeFrame's catch turns them into
        /// errorException with the error flag set.
        /// </summary>
        public void ThrowError(string message)
        {
            throw new System.Exception(message);
        }

        /// <summary>
        /// Clears picture-level coding modes; used for the extended header before its mode bits are
        /// read.
        /// </summary>
        public void ResetPictureModes(H263ModeFlags modes)
        {
            modes.advPred = 0;
            modes.SAC = 0;
            modes.UMV = 0;
            modes.PBframes = 0;
            modes.redResUp = 0;
            modes.resample = 0;
        }

        /// <summary>
        /// Clears every optional-mode flag so that options from an earlier picture do not carry
        /// over.
        /// </summary>
        public void ResetOppModes(H263Options options)
        {
            options.advIntra = 0;
            options.advPred = 0;
            options.altInterVLC = 0;
            options.deblockFilt = 0;
            options.ISD = 0;
            options.modQuant = 0;
            options.RPS = 0;
            options.SAC = 0;
            options.sliceStruct = 0;
            options.UMV = 0;
        }

        public int GetStatusOk()
        {
            return H263_STATUS_OK;
        }

        /// <summary>
        /// Fills picture.warpParams for reference picture resampling and sets the fill mode and
        /// colour. EP pictures derive their vectors from the reference layer, and other pictures
        /// read them from the bitstream.
        /// </summary>
        public int ParseWarpParams()
        {
            PictureHeader picture = VideoSeq.VideoPicture;
            PictureParams format = VideoSeq.VideoPicture.Format;
            int mvdX = 0, mvdY = 0;

            if (picture.picture_coding_type == PictureType.EpPicture)
            {
                // Eight refinement bits, two per corner vector: bit 7 is corner 0's dx, bit 6 its
                // dy, bit 5 corner 1's dx, and so on.
                uint bits = BitStream.GetBits(8);
                MotionVector[] referenceWarp;
                if (picture.ref_layer_num != 1)
                {
                    referenceWarp = VideoSeq.enhLayers[picture.ref_layer_num - 2].warpParams;
                }
                else
                {
                    referenceWarp = VideoSeq.warpParams;
                }

                // Vectors are doubled in each direction that changes size. Scalability type 4
                // keeps the width, so x is not shifted; type 3 keeps the height, so y is not
                // shifted.
                int shiftX = format.scalability_type == 4 ? 0 : 1;
                int shiftY = format.scalability_type == 3 ? 0 : 1;

                for (int i = 0; i < 4; i++)
                {
                    int bit = ((int)bits >> (7 - 2 * i)) & 1;
                    // The refined vector is written to both the picture and the layer's stored
                    // copy. For example, a reference dx of 5 with shift 1 and bit 1 gives 11.
                    VideoSeq.enhLayers[picture.EnhancementLayerNumber - 2].warpParams[i].dx = picture.warpParams[i].dx = (short)((referenceWarp[i].dx << shiftX) + bit);
                    bit = ((int)bits >> (6 - 2 * i)) & 1;
                    VideoSeq.enhLayers[picture.EnhancementLayerNumber - 2].warpParams[i].dy = picture.warpParams[i].dy = (short)((referenceWarp[i].dy << shiftY) + bit);
                }

                picture.FillMode = VideoSeq.fillMode;
                if (picture.FillMode == 0)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        picture.FillColor[i] = VideoSeq.fillColor[i];
                    }
                }
                return H263_STATUS_OK;
            }

            // Four motion-vector-difference pairs, one per corner, read in order.
            for (int i = 0; i < 4; i++)
            {
                this.ReadMvdComponents(ref mvdX, ref mvdY);
                picture.warpParams[i].dx = (short)mvdX;
                picture.warpParams[i].dy = (short)mvdY;
            }

            // Fill mode 0 is followed by an explicit colour: one 8-bit value, then two 9-bit reads
            // of which only the low 8 bits are kept.
            picture.FillMode = (int)BitStream.GetBits(2);
            if (picture.FillMode == 0)
            {
                picture.FillColor[0] = (int)BitStream.GetBits(8);
                for (int i = 1; i < 3; i++)
                {
                    uint bits = BitStream.GetBits(9);
                    picture.FillColor[i] = (int)bits & 255;
                }
            }
            return H263_STATUS_OK;
        }

        /// <summary>
        /// Parses the short picture header used when stream_subtype equals IncludeFlvSupport: a
        /// 1-bit value, an 8-bit temporal reference, a 3-bit size code, then picture type and
        /// quantiser. Afterwards it sets the macroblock and GOB counts.
        /// </summary>
        public int ParsePictureHeader()
        {
            PictureHeader picture = VideoSeq.VideoPicture;
            H263Options oppModes = VideoSeq.VideoPicture.oppmodes;
            H263Options baseOptions;
            uint bits;

            picture.sorenson_format = BitStream.GetBit();
            // Keeps the previous temporal reference so that later code can compare the two.
            picture.prev_temporal_reference = picture.temporal_reference;
            picture.temporal_reference = (int)BitStream.GetBits(8);

            // Codes 0 and 1 carry explicit 8- or 16-bit dimensions; 2 to 6 select fixed sizes; 7
            // raises an error.
            int sizeCode = (int)BitStream.GetBits(3);
            switch (sizeCode)
            {
                case 0:
                    picture.width = (int)BitStream.GetBits(8);
                    picture.Height = (int)BitStream.GetBits(8);
                    break;
                case 1:
                    picture.width = (int)BitStream.GetBits(16);
                    picture.Height = (int)BitStream.GetBits(16);
                    break;
                case 2:
                    picture.width = 352;
                    picture.Height = 288;
                    break; // CIF
                case 3:
                    picture.width = 176;
                    picture.Height = 144;
                    break; // QCIF
                case 4:
                    picture.width = 128;
                    picture.Height = 96;
                    break; // SQCIF
                case 5:
                    picture.width = 320;
                    picture.Height = 240;
                    break;
                case 6:
                    picture.width = 160;
                    picture.Height = 120;
                    break;
                default:
                    this.ThrowError(StringLookupB.Lookup(289419371));
                    return H263_STATUS_PARSE_ERROR;
            }

            // The top two bits give the picture type (0 I, 1 P, 2 the unreferenced P kind, 3 an
            // error) and the low five bits the quantiser. Bit 5 is not read.
            bits = BitStream.GetBits(8);
            switch (bits >> 6)
            {
                case 0:
                    picture.picture_coding_type = PictureType.IPicture;
                    break;
                case 1:
                    picture.picture_coding_type = PictureType.PPicture;
                    break;
                case 2:
                    picture.picture_coding_type = PictureType.PUnReferencedPicture;
                    break;
                default:
                    this.ThrowError(BoxWriter.GetString(289419367));
                    return H263_STATUS_PARSE_ERROR;
            }

            picture.PicQuant = (int)bits & 31;
            picture.prev_clock_conversion_code = picture.ClockConversionCode;
            picture.prev_clock_divisor = picture.ClockDivisor;
            picture.rtype = 0;

            baseOptions = VideoSeq.oppmodes[0];
            // This header carries no optional modes, so both the sequence's base options and the
            // picture's options are cleared.
            this.ResetOppModes(baseOptions);
            this.ResetOppModes(oppModes);

            // Skips extra-information bytes: each 1 flag bit is followed by 8 ignored bits, and a
            // 0 flag ends the list.
            while (BitStream.GetBit() != 0)
            {
                BitStream.GetBits(8);
            }

            // Rounds up to whole 16-pixel macroblocks. For example, a width of 176 gives 11 and a
            // width of 180 gives 12.
            picture.MacroBlockPerRow = (picture.width + 15) >> 4;
            picture.MacroBlockPerCol = (picture.Height + 15) >> 4;

            // Tall pictures group 2 macroblock rows per GOB above 400 lines and 4 above 800. For
            // example, 1088 lines give 68 rows and (68 + 3) >> 2 = 17 GOBs.
            if (picture.Height > 400)
            {
                if (picture.Height > 800)
                {
                    picture.RowsPerGOB = 4;
                    picture.num_gobs_in_pic = (picture.MacroBlockPerCol + 3) >> 2;
                }
                else
                {
                    picture.RowsPerGOB = 2;
                    picture.num_gobs_in_pic = (picture.MacroBlockPerCol + 1) >> 1;
                }
            }
            else
            {
                picture.RowsPerGOB = 1;
                picture.num_gobs_in_pic = picture.MacroBlockPerCol;
            }
            return H263_STATUS_OK;
        }

        /// <summary>
        /// Parses a full H.263 picture header after the start code: PTYPE, and for source format 7
        /// also PLUSPTYPE with optional fields. It updates the picture's modes, options, format,
        /// layer data and macroblock geometry, and raises an error on reserved values.
        /// </summary>
        public int ParsePictureExtension()
        {
            H263Options layerOptions = null;
            PictureParams layerFormat = null;
            int sourceFormat;
            int isEnhancement = 0;
            uint bits;
            PictureHeader picture = VideoSeq.VideoPicture;
            H263ModeFlags modes = VideoSeq.VideoPicture.Modes;
            H263Options oppModes = VideoSeq.VideoPicture.oppmodes;
            PictureParams format = VideoSeq.VideoPicture.Format;
            H263ModeFlags newModes = new H263ModeFlags();
            H263Options newOptions = new H263Options();

            // Defaults the pixel aspect code to 2; a custom-format header can change it below.
            format.PAR_code = 2;
            picture.prev_temporal_reference = picture.temporal_reference;
            picture.temporal_reference = (int)BitStream.GetBits(8);
            bits = BitStream.GetBits(8);
            // The first two PTYPE bits must be binary 10.
            if ((bits >> 6) != 2)
            {
                this.ThrowError(StringLookupA.Lookup(289419373));
                return H263_STATUS_PARSE_ERROR;
            }

            picture.split_screen_indicator = (int)(bits >> 5) & 1;
            picture.DocumentCameraIndicator = (int)(bits >> 4) & 1;
            picture.FullPictureFreezeRelease = (int)(bits >> 3) & 1;
            sourceFormat = (int)bits & 7;
            // Source formats 0 and 6 are rejected here; 7 selects the extended header.
            if (sourceFormat == 0 || sourceFormat == 6)
            {
                this.ThrowError(XorStringDecoderA.Decode(289419372));
                return H263_STATUS_PARSE_ERROR;
            }

            if (sourceFormat == 7)
            {
                picture.plusptype = 1;
            }
            else
            {
                picture.plusptype = 0;
            }

            picture.prev_PCF = picture.PCF;
            picture.prev_clock_conversion_code = picture.ClockConversionCode;
            picture.prev_clock_divisor = picture.ClockDivisor;

            // Plain PTYPE: five bits give the coding type (0 or 1, cast directly) and the UMV,
            // SAC, advanced prediction and PB flags. The size comes from the source-format tables.
            if (picture.plusptype == 0)
            {
                picture.rtype = 0;
                bits = BitStream.GetBits(5);
                picture.picture_coding_type = (PictureType)(int)((bits >> 4) & 1);
                newModes.UMV = (int)(bits >> 3) & 1;
                newModes.SAC = (int)(bits >> 2) & 1;
                newModes.advPred = (int)(bits >> 1) & 1;
                newModes.PBframes = (int)bits & 1;
                newModes.redResUp = 0;
                newModes.resample = 0;
                if (newModes.PBframes != 0)
                {
                    picture.picture_coding_type = PictureType.PbPicture;
                }

                layerOptions = VideoSeq.oppmodes[0];
                this.ResetOppModes(layerOptions);
                this.ResetOppModes(oppModes);
                picture.Height = H263Encoder.h263_pic_height[sourceFormat - 1];
                picture.width = H263Encoder.h263_pic_width[sourceFormat - 1];
            }
            else
            {
                this.ResetPictureModes(newModes);
                // UFEP values above 1 are treated as 1, meaning the optional part is present.
                picture.ufep = (int)BitStream.GetBits(3);
                if (picture.ufep > 1)
                {
                    picture.ufep = 1;
                }

                if (picture.ufep == 1)
                {
                    // OPPTYPE: 3 bits of source format, then PCF and ten option flags from UMV
                    // down to modified quantisation. Bits below bit 4 are not used.
                    bits = BitStream.GetBits(18);
                    sourceFormat = (int)bits >> 15;
                    if (sourceFormat == 0 || sourceFormat == 7)
                    {
                        this.ThrowError(StringLookupB.Lookup(289419370));
                        return H263_STATUS_PARSE_ERROR;
                    }
                    picture.PCF = (byte)((bits >> 14) & 1u);
                    newOptions.UMV = (byte)((bits >> 13) & 1u);
                    newOptions.SAC = (byte)((bits >> 12) & 1u);
                    newOptions.advPred = (byte)((bits >> 11) & 1u);
                    newOptions.advIntra = (byte)((bits >> 10) & 1u);
                    newOptions.deblockFilt = (byte)((bits >> 9) & 1u);
                    newOptions.sliceStruct = (byte)((bits >> 8) & 1u);
                    newOptions.RPS = (byte)((bits >> 7) & 1u);
                    newOptions.ISD = (byte)((bits >> 6) & 1u);
                    newOptions.altInterVLC = (byte)((bits >> 5) & 1u);
                    newOptions.modQuant = (byte)((bits >> 4) & 1u);
                }
                else
                {
                    this.ResetOppModes(newOptions);
                }

                // MPPTYPE: the top 3 bits give the coding type, then the resampling,
                // reduced-resolution and rounding bits. Types above 5 are rejected.
                bits = BitStream.GetBits(9);
                picture.picture_coding_type = (PictureType)(int)(bits >> 6);
                if ((int)picture.picture_coding_type > 5)
                {
                    this.ThrowError(StringTable.GetString(289419371));
                    return H263_STATUS_PARSE_ERROR;
                }

                // B, EP and EI pictures carry an enhancement layer number below.
                if (picture.picture_coding_type == PictureType.BPicture
                    || picture.picture_coding_type == PictureType.EpPicture
                    || picture.picture_coding_type == PictureType.EiPicture)
                {
                    isEnhancement = 1;
                }
                else
                {
                    isEnhancement = 0;
                }

                newModes.resample = (int)(bits >> 5) & 1;
                newModes.redResUp = (int)(bits >> 4) & 1;
                picture.rtype = (int)(bits >> 3) & 1;
                picture.CPM = (int)BitStream.GetBit();
                if (picture.CPM != 0)
                {
                    picture.PSBI = (int)BitStream.GetBits(2);
                }

                if (picture.ufep == 1)
                {
                    if (sourceFormat != 6)
                    {
                        format.height = H263Encoder.h263_pic_height[sourceFormat - 1];
                        format.width = H263Encoder.h263_pic_width[sourceFormat - 1];
                    }
                    else
                    {
                        // Custom format: 4 bits of PAR code, 9 bits of width indication, one bit
                        // not read, and 9 bits of height indication. For example, width indication
                        // 87 and height indication 36 give (87+1)*4 = 352 by 36*4 = 144.
                        bits = BitStream.GetBits(23);
                        format.PAR_code = (int)bits >> 19;
                        // PAR codes 6 to 14 are reset to 0; code 15 is followed by an explicit
                        // 8-bit width and height, neither of which may be 0.
                        if (format.PAR_code > 5 && format.PAR_code < 15)
                        {
                            format.PAR_code = 0;
                        }
                        int widthIndication = (int)(bits >> 10) & 511;
                        int heightIndication = (int)bits & 511;
                        format.height = heightIndication * 4;
                        format.width = (widthIndication + 1) * 4;

                        /* Extended PAR */
                        if (format.PAR_code == 15)
                        {
                            format.PAR_width = (int)BitStream.GetBits(8);
                            if (format.PAR_width == 0)
                            {
                                this.ThrowError(StringTableA.GetString(289419371));
                                return H263_STATUS_PARSE_ERROR;
                            }
                            format.PAR_height = (int)BitStream.GetBits(8);
                            if (format.PAR_height == 0)
                            {
                                this.ThrowError(StringLookupB.Lookup(289419369));
                                return H263_STATUS_PARSE_ERROR;
                            }
                        }
                    }

                    if (picture.PCF != 0)
                    {
                        // The top bit is the clock conversion code and the low 7 bits the divisor,
                        // which must not be 0 because OpenStream divides by the interval built
                        // from it.
                        bits = BitStream.GetBits(8);
                        picture.ClockConversionCode = (int)bits >> 7;
                        picture.ClockDivisor = (int)bits & 127;
                        if (picture.ClockDivisor == 0)
                        {
                            this.ThrowError(TextDecoder.DecodeText(289419369));
                            return H263_STATUS_PARSE_ERROR;
                        }
                    }
                }

                if (picture.PCF != 0)
                {
                    // Two extended bits extend the temporal reference to 10 bits. For example,
                    // reference 10 with extension 3 gives 10 + 768 = 778.
                    int extendedReference = (int)BitStream.GetBits(2);
                    picture.temporal_reference += extendedReference << 8;
                }

                if (picture.ufep == 1)
                {
                    // A 1 bit selects limited UMV; otherwise the next bit must be 1 and selects
                    // unlimited UMV.
                    if (newOptions.UMV != 0)
                    {
                        if (BitStream.GetBit() != 0)
                        {
                            picture.unlimited_UMV = 0;
                        }
                        else
                        {
                            if (BitStream.GetBit() == 0)
                            {
                                this.ThrowError(XorStringDecoderA.Decode(289419371));
                                return H263_STATUS_PARSE_ERROR;
                            }
                            picture.unlimited_UMV = 1;
                        }
                    }
                    if (newOptions.sliceStruct != 0)
                    {
                        picture.sliceSubmodes = (int)BitStream.GetBits(2);
                    }
                }

                if (isEnhancement == 0)
                {
                    picture.EnhancementLayerNumber = 1;
                    layerOptions = VideoSeq.oppmodes[0];
                    layerFormat = VideoSeq.format[0];
                }
                else
                {
                    // Layer numbers index arrays at number - 1 and number - 2, so 0 is rejected.
                    picture.EnhancementLayerNumber = (int)BitStream.GetBits(4);
                    if (picture.EnhancementLayerNumber == 0)
                    {
                        this.ThrowError(StringDecoder.Decode(289419366));
                        return H263_STATUS_PARSE_ERROR;
                    }
                    layerOptions = VideoSeq.oppmodes[picture.EnhancementLayerNumber - 1];
                    layerFormat = VideoSeq.format[picture.EnhancementLayerNumber - 1];

                    if (picture.ufep == 1)
                    {
                        picture.ref_layer_num = (int)BitStream.GetBits(4);
                        if (picture.ref_layer_num == 0)
                        {
                            this.ThrowError(XorStringDecoderB.Decode(289419370));
                            return H263_STATUS_PARSE_ERROR;
                        }
                        VideoSeq.ref_layer_num[picture.EnhancementLayerNumber - 1] = picture.ref_layer_num;
                        // The layer's scalability type comes from comparing its size with the
                        // reference layer's: same size gives 1 for B or 2 otherwise, same height
                        // only gives 3, same width only gives 4, and both different gives 5.
                        if (format.height == VideoSeq.format[picture.ref_layer_num - 1].height)
                        {
                            if (format.width == VideoSeq.format[picture.ref_layer_num - 1].width)
                            {
                                format.scalability_type = picture.picture_coding_type == PictureType.BPicture ? 1 : 2;
                            }
                            else
                            {
                                format.scalability_type = 3;
                            }
                        }
                        else if (format.width == VideoSeq.format[picture.ref_layer_num - 1].width)
                        {
                            format.scalability_type = 4;
                        }
                        else
                        {
                            format.scalability_type = 5;
                        }
                    }
                    else
                    {
                        // Without UFEP the stored reference layer is reused. For B pictures, a run
                        // of B pictures keeps one saved reference, and the first B after another
                        // type references its own layer.
                        picture.ref_layer_num = VideoSeq.ref_layer_num[picture.EnhancementLayerNumber - 1];
                        if (picture.picture_coding_type == PictureType.BPicture)
                        {
                            if (VideoSeq.prev_pic_type[picture.EnhancementLayerNumber - 1] == PictureType.BPicture)
                            {
                                picture.ref_layer_num = VideoSeq.ref_layer_num_b[picture.EnhancementLayerNumber - 1];
                            }
                            else
                            {
                                VideoSeq.ref_layer_num_b[picture.EnhancementLayerNumber - 1] = picture.ref_layer_num = picture.EnhancementLayerNumber;
                            }
                        }
                    }
                }

                if (newOptions.RPS != 0)
                {
                    if (picture.ufep == 1)
                    {
                        // Values below 4 are rejected.
                        picture.RPSflags = (int)BitStream.GetBits(3);
                        if (picture.RPSflags < 4)
                        {
                            this.ThrowError(XorStringDecoderA.Decode(289419370));
                            return H263_STATUS_PARSE_ERROR;
                        }
                    }
                    // An optional 10-bit predicted temporal reference follows a 1 bit. Then either
                    // a 1 bit, or a 0 followed by a 1 bit, is accepted; anything else raises an
                    // error.
                    if (BitStream.GetBit() == 1)
                    {
                        picture.pred_temp_ref = (int)BitStream.GetBits(10);
                    }
                    if (BitStream.GetBit() == 1)
                    {
                        this.GetStatusOk();
                    }
                    else if (BitStream.GetBit() == 0)
                    {
                        this.ThrowError(XorStringDecoderB.Decode(289419369));
                        return H263_STATUS_PARSE_ERROR;
                    }
                }

                if (newModes.resample != 0)
                {
                    // Only values 2 and 3 are valid; the low bit is kept as the warp flag.
                    picture.wda = (int)BitStream.GetBits(2);
                    if (picture.wda < 2)
                    {
                        this.ThrowError(StringTable.GetString(289419370));
                        return H263_STATUS_PARSE_ERROR;
                    }
                    picture.wda &= 1;
                    this.ParseWarpParams();
                }

                // With UFEP the new options and format are saved into the layer's slots; without
                // it the picture takes them back from those slots.
                if (picture.ufep == 1)
                {
                    layerOptions.CopyFrom(newOptions);
                    oppModes.CopyFrom(newOptions);
                    layerFormat.CopyFrom(format);
                }
                else
                {
                    oppModes.CopyFrom(layerOptions);
                    format.CopyFrom(layerFormat);
                }
                picture.Height = format.height;
                picture.width = format.width;
            }

            modes.UMV = newModes.UMV;
            modes.SAC = newModes.SAC;
            modes.advPred = newModes.advPred;
            modes.PBframes = newModes.PBframes;
            modes.redResUp = newModes.redResUp;
            modes.resample = newModes.resample;

            // Options that do not apply to the parsed picture type are cleared here, whatever the
            // header said.
            if (picture.picture_coding_type == PictureType.IPicture)
            {
                oppModes.altInterVLC = 0;
                oppModes.advPred = 0;
                oppModes.UMV = 0;
                modes.advPred = 0;
                modes.UMV = 0;
                modes.redResUp = 0;
                modes.resample = 0;
            }
            else if (picture.picture_coding_type == PictureType.BPicture)
            {
                oppModes.advPred = 0;
                oppModes.deblockFilt = 0;
                oppModes.SAC = 0;
                modes.SAC = 0;
            }
            else if (picture.picture_coding_type == PictureType.EiPicture)
            {
                oppModes.altInterVLC = 0;
                oppModes.UMV = oppModes.SAC = oppModes.advPred = 0;
                modes.UMV = modes.SAC = modes.advPred = 0;
                modes.resample = modes.redResUp = 0;
            }
            else if (picture.picture_coding_type == PictureType.EpPicture)
            {
                modes.SAC = modes.advPred = 0;
                oppModes.advPred = 0;
                oppModes.SAC = 0;
            }

            picture.PicQuant = (int)BitStream.GetBits(5);
            if (picture.plusptype == 0)
            {
                picture.CPM = (int)BitStream.GetBit();
                if (picture.CPM != 0)
                {
                    picture.PSBI = (int)BitStream.GetBits(2);
                }
            }

            // PB and improved PB pictures carry a B temporal reference of 5 bits with a custom
            // clock or 3 bits without, plus a 2-bit DBQUANT.
            if (picture.picture_coding_type == PictureType.PbPicture || picture.picture_coding_type == PictureType.IPbPicture)
            {
                if (picture.PCF != 0)
                {
                    picture.temporal_reference_B = (int)BitStream.GetBits(5);
                }
                else
                {
                    picture.temporal_reference_B = (int)BitStream.GetBits(3);
                }
                picture.DbQuant = (int)BitStream.GetBits(2);
            }

            while (BitStream.GetBit() != 0)
            {
                BitStream.GetBits(8);
            }

            // Reduced-resolution update uses 32-pixel macroblocks, so 352 pixels give (352 + 31)
            // >> 5 = 11 macroblocks. Only pictures taller than 800 lines use 2 rows per GOB.
            if (modes.redResUp != 0)
            {
                picture.MacroBlockPerRow = (picture.width + 31) >> 5;
                picture.MacroBlockPerCol = (picture.Height + 31) >> 5;
                if (picture.Height > 800)
                {
                    picture.RowsPerGOB = 2;
                    picture.num_gobs_in_pic = (picture.MacroBlockPerCol + 1) >> 1;
                }
                else
                {
                    picture.RowsPerGOB = 1;
                    picture.num_gobs_in_pic = picture.MacroBlockPerCol;
                }
            }
            else
            {
                picture.MacroBlockPerRow = (picture.width + 15) >> 4;
                picture.MacroBlockPerCol = (picture.Height + 15) >> 4;
                if (picture.Height > 400)
                {
                    if (picture.Height > 800)
                    {
                        picture.RowsPerGOB = 4;
                        picture.num_gobs_in_pic = (picture.MacroBlockPerCol + 3) >> 2;
                    }
                    else
                    {
                        picture.RowsPerGOB = 2;
                        picture.num_gobs_in_pic = (picture.MacroBlockPerCol + 1) >> 1;
                    }
                }
                else
                {
                    picture.RowsPerGOB = 1;
                    picture.num_gobs_in_pic = picture.MacroBlockPerCol;
                }
            }
            return H263_STATUS_OK;
        }

        /// <summary>
        /// Sets up per-sequence macroblock state: time resolution, picture index, the size of the
        /// four main frames, one Macroblock per position, one B motion-vector row, and the intra
        /// prediction block links. A count of 0 or less means the current picture's count is used.
        /// </summary>
        public int AllocateMacroBlocks(int mbPerRow, int mbPerCol)
        {
            DctBlock[] blocks;
            PictureHeader picture = VideoSeq.VideoPicture;
            int index;
            int current, neighbour, position, column;

            VideoSeq.picture_time_increment_resolution = H263Encoder.H263_PIC_TIME_INCR_RESOLUTION;
            VideoSeq.PicIndex = 0;

            if (mbPerRow <= 0)
            {
                mbPerRow = VideoSeq.VideoPicture.MacroBlockPerRow;
            }
            if (mbPerCol <= 0)
            {
                mbPerCol = VideoSeq.VideoPicture.MacroBlockPerCol;
            }

            VideoSeq.cFrame.MbPerRow = VideoSeq.rFrame.MbPerRow = VideoSeq.nFrame.MbPerRow = VideoSeq.bFrame.MbPerRow = mbPerRow;
            VideoSeq.cFrame.MbPerCol = VideoSeq.rFrame.MbPerCol = VideoSeq.nFrame.MbPerCol = VideoSeq.bFrame.MbPerCol = mbPerCol;
            VideoSeq.cFrame.Width = VideoSeq.rFrame.Width = VideoSeq.nFrame.Width = VideoSeq.bFrame.Width = picture.width;
            VideoSeq.cFrame.Height = VideoSeq.rFrame.Height = VideoSeq.nFrame.Height = VideoSeq.bFrame.Height = picture.Height;
            VideoSeq.num_of_MBs = mbPerRow * mbPerCol;

            VideoSeq.MBinfo = new Macroblock[mbPerRow * mbPerCol];
            for (index = 0; index < mbPerRow * mbPerCol; index++)
            {
                VideoSeq.MBinfo[index] = new Macroblock();
            }

            // Holds two motion vectors per macroblock column.
            VideoSeq.Bmv = new MotionVector[2 * mbPerRow];

            // Six blocks per macroblock column plus one extra group, so that links from the last
            // column stay inside the array.
            VideoSeq.IntraPredBuff.block = new DctBlock[(mbPerRow + 1) * 6];
            for (index = 0; index < (mbPerRow + 1) * 6; index++)
            {
                VideoSeq.IntraPredBuff.block[index] = new DctBlock();
            }

            blocks = VideoSeq.IntraPredBuff.block;
            current = 0;
            neighbour = 6;
            position = 0;
            // Each block gets two indices, ipredA and ipredC, into the same array, pointing into
            // its own six-block group or the next one. For column 0, block 0 gets A = 1 and C = 8.
            // The extra last group gets no links.
            for (column = 0; column < mbPerRow; column++)
            {
                blocks[position].ipredA = current + 1;
                blocks[position++].ipredC = neighbour + 2;
                blocks[position].ipredA = neighbour;
                blocks[position++].ipredC = neighbour + 3;
                blocks[position].ipredA = current + 3;
                blocks[position++].ipredC = neighbour;
                blocks[position].ipredA = neighbour + 2;
                blocks[position++].ipredC = neighbour + 1;
                blocks[position].ipredA = current + 4;
                blocks[position++].ipredC = neighbour + 4;
                blocks[position].ipredA = current + 5;
                blocks[position++].ipredC = neighbour + 5;
                current += 6;
                neighbour += 6;
            }

            return H263_STATUS_OK;
        }

        /// <summary>
        /// Allocates Mid buffers for cFrame, rFrame, nFrame and bFrame in that order, stopping at
        /// the first result other than resultOk.
        /// </summary>
        public int SelectReferenceFrame()
        {
            int result = resultOk;
            result = this.AllocateFrameMid(VideoSeq.cFrame);
            if (result != resultOk)
            {
                return result;
            }
            result = this.AllocateFrameMid(VideoSeq.rFrame);
            if (result != resultOk)
            {
                return result;
            }
            result = this.AllocateFrameMid(VideoSeq.nFrame);
            if (result != resultOk)
            {
                return result;
            }
            result = this.AllocateFrameMid(VideoSeq.bFrame);
            return result;
        }

        /// <summary>
        /// Per-sequence setup run before the first picture: chooses the header mode and flush
        /// behaviour, allocates macroblock and Mid buffers, maps the PAR code to an aspect ratio,
        /// and marks the sequence started.
        /// </summary>
        protected int SetupAspectRatio()
        {
            int result = resultOk;

            pendingBPicture = false;
            if (streamInfo.stream_subtype == IncludeFlvSupport)
            {
                sorenson = 1;
                flushPending = 0;
                // The short-header mode never delays output, so the delayed-output flag is
                // cleared.
                streamInfo.lFlags &= ~delayedOutputFlag;
            }
            else
            {
                sorenson = 0;
                flushPending = streamInfo.lFlags & delayedOutputFlag;
            }

            if (AllocateMacroBlocks(-1, -1) != resultOk)
            {
                return errorNoMemory;
            }

            result = SelectReferenceFrame();
            if (result != resultOk)
            {
                return errorNoMemory;
            }

            // Codes 0 and 2 both give 12:11, and 1 gives square pixels. Codes above 5 take the
            // explicit PAR values, which the header parser sets only for code 15.
            switch (VideoSeq.VideoPicture.Format.PAR_code)
            {
                case 1:
                    streamInfo.aspect_ratio_width = 1;
                    streamInfo.aspect_ratio_height = 1;
                    break;
                case 0:
                case 2:
                    streamInfo.aspect_ratio_width = 12;
                    streamInfo.aspect_ratio_height = 11;
                    break;
                case 3:
                    streamInfo.aspect_ratio_width = 10;
                    streamInfo.aspect_ratio_height = 11;
                    break;
                case 4:
                    streamInfo.aspect_ratio_width = 16;
                    streamInfo.aspect_ratio_height = 11;
                    break;
                case 5:
                    streamInfo.aspect_ratio_width = 40;
                    streamInfo.aspect_ratio_height = 33;
                    break;
                default:
                    streamInfo.aspect_ratio_width = VideoSeq.VideoPicture.Format.PAR_width;
                    streamInfo.aspect_ratio_height = VideoSeq.VideoPicture.Format.PAR_height;
                    break;
            }

            streamInfo.m_pData.isInit = 1;
            sequenceStarted = true;
            return result;
        }

        /// <summary>
        /// Clears display queues, pending B state and timestamps so that decoding can restart, for
        /// example after a seek, while keeping the allocated buffers. It does nothing when no
        /// sequence has started.
        /// </summary>
        public int ResetDecoderState()
        {
            if (!opened)
            {
                return errorNotOpened;
            }
            if (sequenceStarted)
            {
                VideoSeq.PicIndex = 0;
                VideoSeq.Bpics_to_show = VideoSeq.Ppics_to_show = 0;
                VideoSeq.prevP_pic_time = VideoSeq.ref_pic_time = 0;
                VideoSeq.prevP_temporal_reference = 0;
                pendingBPicture = false;
                firstTimestamp = -1;
                currentTimestamp = 0;
                VideoSeq.vFrame = null;
            }
            return resultOk;
        }

        /// <summary>
        /// Allocates one buffer holding a bordered luma area, filled with 0, followed by half that
        /// size for chroma, filled with 128. The frame's strides are set to match.
        /// </summary>
        public int AllocateFrameMid(Picture frame)
        {
            // Addition binds tighter than <<, so this is (MbPerRow + 2 * border) * 16.
            int stride = frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB << 4;
            int rows = frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB << 4;
            frame.Mid = new byte[stride * rows + (stride * rows >> 1)];
            this.FillBytes2(0, frame.Mid, 0, stride * rows);
            this.FillBytes2(128, frame.Mid, stride * rows, stride * rows >> 1);
            frame.StepY = stride;
            frame.StepCb = stride >> 1;
            frame.StepCr = stride >> 1;
            return resultOk;
        }

        /// <summary>
        /// Allocates separate Y, Cb and Cr arrays with a border of H263_NUM_EXT_MB macroblocks.
        /// Prediction offsets point past 16 luma or 8 chroma rows and columns to the first visible
        /// sample.
        /// </summary>
        public void AllocateFramePlanes(Picture frame)
        {
            int chromaWidth = frame.MbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB << 3;
            int chromaHeight = frame.MbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB << 3;
            int lumaWidth = chromaWidth << 1;
            int lumaHeight = chromaHeight << 1;
            frame.AnchorY = new byte[lumaWidth * lumaHeight];
            frame.PlaneY = frame.AnchorY;
            frame.AnchorOffsetY = 0;
            // For a luma width W this is 16*W + 16, meaning 16 rows down and 16 columns in.
            frame.PredOffsetY = frame.AnchorOffsetY + lumaWidth * 16 + 16;
            frame.AnchorCb = new byte[chromaWidth * chromaHeight];
            frame.AnchorOffsetCb = 0;
            frame.PlaneCb = frame.AnchorCb;
            frame.PredOffsetCb = frame.AnchorOffsetCb + chromaWidth * 8 + 8;
            frame.AnchorCr = new byte[chromaWidth * chromaHeight];
            frame.AnchorOffsetCr = 0;
            frame.PlaneCr = frame.AnchorCr;
            frame.PredOffsetCr = frame.AnchorOffsetCr + chromaWidth * 8 + 8;
        }

        /// <summary>
        /// Plane storage for the four main frames; aFrame gets it only when it already has a Mid
        /// buffer.
        /// </summary>
        public void AllocateAllFrames()
        {
            this.AllocateFramePlanes(VideoSeq.cFrame);
            this.AllocateFramePlanes(VideoSeq.rFrame);
            this.AllocateFramePlanes(VideoSeq.nFrame);
            this.AllocateFramePlanes(VideoSeq.bFrame);
            if (VideoSeq.aFrame.Mid != null)
            {
                this.AllocateFramePlanes(VideoSeq.aFrame);
            }
        }

        /// <summary>
        /// Resizes one frame to the current picture. The frame gets a single Mid buffer holding Y,
        /// then Cb, then Cr, and all three Anchor references point to it with different offsets.
        /// </summary>
        public int AllocateFrameBuffers(Picture frame)
        {
            frame.Mid = null;

            int result = resultOk;

            int mbPerRow = VideoSeq.VideoPicture.MacroBlockPerRow;
            int mbPerCol = VideoSeq.VideoPicture.MacroBlockPerCol;
            int stride = mbPerRow + 2 * H263Encoder.H263_NUM_EXT_MB << 4;
            int rows = mbPerCol + 2 * H263Encoder.H263_NUM_EXT_MB << 4;

            frame.MbPerRow = mbPerRow;
            frame.MbPerCol = mbPerCol;
            frame.Width = VideoSeq.VideoPicture.width;
            frame.Height = VideoSeq.VideoPicture.Height;

            frame.StepY = stride;
            frame.StepCb = frame.StepCr = stride >> 1;

            frame.Mid = new byte[stride * rows + (stride * rows >> 1)];
            frame.AnchorY = frame.Mid;
            frame.AnchorOffsetY = 0;
            this.FillBytes2(0, frame.AnchorY, frame.AnchorOffsetY, stride * rows);
            frame.PlaneY = frame.AnchorY;
            frame.PredOffsetY = frame.AnchorOffsetY + stride * 16 + 16;

            // Cb starts after stride * rows luma bytes. The chroma half is filled with 128, then
            // stride and rows are halved for chroma.
            frame.AnchorCb = frame.AnchorY;
            frame.AnchorOffsetCb = frame.AnchorOffsetY + stride * rows;
            this.FillBytes2(128, frame.AnchorCb, frame.AnchorOffsetCb, stride * rows >> 1);
            stride >>= 1;
            rows >>= 1;
            frame.PlaneCb = frame.AnchorCb;
            frame.PredOffsetCb = frame.AnchorOffsetCb + stride * 8 + 8;

            frame.AnchorCr = frame.AnchorCb;
            // Cr starts one quarter-size plane after Cb, so Y, Cb and Cr are in a 4:1:1 size ratio
            // within Mid.
            frame.AnchorOffsetCr = frame.AnchorOffsetCb + stride * rows;
            frame.PlaneCr = frame.AnchorCr;
            frame.PredOffsetCr = frame.AnchorOffsetCr + stride * 8 + 8;

            return result;
        }

        /// <summary>
        /// Acts on the DecodePicture bit mask: rebuilds MBinfo for bit 256 and reallocates each
        /// named frame through AllocateFrameBuffers. It stops at the first failure.
        /// </summary>
        public int ClipToByte(int flags)
        {
            FrameSet layer;
            int result = resultOk;

            if ((flags & 256) != 0)
            {
                VideoSeq.num_of_MBs = VideoSeq.VideoPicture.MacroBlockPerCol * VideoSeq.VideoPicture.MacroBlockPerRow;
                VideoSeq.MBinfo = new Macroblock[VideoSeq.num_of_MBs];
                for (int index = 0; index < VideoSeq.num_of_MBs; index++)
                {
                    VideoSeq.MBinfo[index] = new Macroblock();
                }
            }

            if ((flags & 1) != 0)
            {
                result = this.AllocateFrameBuffers(VideoSeq.rFrame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            if ((flags & 2) != 0)
            {
                result = this.AllocateFrameBuffers(VideoSeq.nFrame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            if ((flags & 4) != 0)
            {
                result = this.AllocateFrameBuffers(VideoSeq.bFrame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            if ((flags & 8) != 0)
            {
                result = this.AllocateFrameBuffers(VideoSeq.aFrame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            // With no layer bits set, nothing beyond the base frames is needed.
            if ((flags & 240) == 0)
            {
                return result;
            }

            // Layer numbers start at 2 for enhancement layers, so layer 2 is at index 0. The
            // FrameSet is created on first use.
            int layerIndex = VideoSeq.VideoPicture.EnhancementLayerNumber - 2;
            if (VideoSeq.enhLayers[layerIndex] == null)
            {
                VideoSeq.enhLayers[layerIndex] = new FrameSet();
            }
            layer = VideoSeq.enhLayers[layerIndex];

            if ((flags & 16) != 0)
            {
                result = this.AllocateFrameBuffers(layer.r_Frame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            if ((flags & 32) != 0)
            {
                result = this.AllocateFrameBuffers(layer.n_Frame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            if ((flags & 64) != 0)
            {
                result = this.AllocateFrameBuffers(layer.c_Frame);
                if (result != resultOk)
                {
                    return result;
                }
            }
            if ((flags & 128) != 0)
            {
                result = this.AllocateFrameBuffers(layer.a_Frame);
            }
            return result;
        }

        /// <summary>
        /// Makes sure the frames of an enhancement layer, and of the layer it references, have
        /// plane storage. Flags are the layer bits shifted down by 4, so set bits name frames that
        /// were just reallocated and are skipped.
        /// </summary>
        public void CopyLayerRefs(int layerNumber, int referenceLayer, int flags)
        {
            FrameSet layer;

            layer = VideoSeq.enhLayers[layerNumber - 2];
            if ((flags & 4) == 0)
            {
                this.EnsureFramePlanes(layer.c_Frame);
            }
            if ((flags & 1) == 0)
            {
                this.EnsureFramePlanes(layer.r_Frame);
            }
            if ((flags & 2) == 0)
            {
                this.EnsureFramePlanes(layer.n_Frame);
            }
            if ((flags & 8) == 0)
            {
                this.EnsureFramePlanes(layer.a_Frame);
            }
            // Layer 1 is the base layer and has no FrameSet, so only higher reference layers are
            // checked.
            if (referenceLayer > 1)
            {
                layer = VideoSeq.enhLayers[referenceLayer - 2];
                this.EnsureFramePlanes(layer.c_Frame);
                this.EnsureFramePlanes(layer.r_Frame);
                this.EnsureFramePlanes(layer.n_Frame);
                this.EnsureFramePlanes(layer.a_Frame);
            }
        }

        /// <summary>
        /// Allocates planes only for frames that have none yet, keeping existing contents.
        /// </summary>
        private void EnsureFramePlanes(Picture frame)
        {
            if (frame.AnchorY == null)
            {
                this.AllocateFramePlanes(frame);
            }
        }

        /// <summary>
        /// Drops the Mid buffers of the layer just decoded and of its reference layer after each
        /// enhancement-layer picture. The next picture of that layer gets new ones through
        /// ClipToByte.
        /// </summary>
        public int ReleaseLayerMids(int layerNumber, int referenceLayer)
        {
            int result;
            FrameSet layer;

            result = resultOk;

            layer = VideoSeq.enhLayers[layerNumber - 2];
            layer.c_Frame.Mid = null;
            layer.r_Frame.Mid = null;
            layer.n_Frame.Mid = null;
            layer.a_Frame.Mid = null;

            if (referenceLayer > 1)
            {
                layer = VideoSeq.enhLayers[referenceLayer - 2];
                layer.c_Frame.Mid = null;
                layer.r_Frame.Mid = null;
                layer.n_Frame.Mid = null;
                layer.a_Frame.Mid = null;
            }
            return result;
        }
    }
}

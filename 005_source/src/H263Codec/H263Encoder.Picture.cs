/*
 * Decodes one picture using the header already parsed into VideoSeq.VideoPicture, and reads
 * macroblock type codes from BitStream. DecodePicture first derives the picture's time from its
 * temporal reference and clock settings. It then rotates VideoSeq's frame buffers or those of an
 * enhancement layer, picks a reference (warped when resampling is on), runs the matching decoder
 * and stamps the result with type and time. It also chooses which frame is shown, delaying
 * reference pictures behind pending B pictures with the Bpics_to_show and Ppics_to_show counters.
 * All of this state lives in VideoSeq and carries over between calls, so pictures must be decoded
 * in bitstream order.
 */
namespace H263Codec
{
    using App.Metadata.Names;
    using H263Codec2;
    using MediaCodec.MotionCore;
    using Model;
    using Text.Tables;

    internal partial class H263Encoder : MotionCompensator
    {
        public int DecodePicture()
        {
            long time;
            int interval;
            int delta;
            FrameSet layer;
            Picture reference;
            Picture baseReference;
            int status = SuccessCode;
            PictureHeader header = VideoSeq.VideoPicture;

            // A reference picture held back behind a B picture is released here: the call only
            // shows rFrame and decodes nothing, so nothing in VideoSeq.VideoPicture is used by
            // this call.
            if (VideoSeq.Ppics_to_show > 0)
            {
                VideoSeq.vFrame = VideoSeq.rFrame;
                VideoSeq.Ppics_to_show--;
                return SuccessCode;
            }

            if (VideoSeq.PicIndex == 0)
            {
                delta = 0;
            }
            else if (header.picture_coding_type == PictureType.BPicture)
            {
                delta = header.temporal_reference - VideoSeq.ref_temporal_reference;
            }
            else
            {
                delta = header.temporal_reference - VideoSeq.prevP_temporal_reference;
            }

            // The temporal reference wraps, so a negative difference is brought back into range:
            // with PCF 0, a current value of 3 after a previous 250 gives -247 + 256 = 9.
            if (delta < 0)
            {
                if (header.PCF == 0)
                {
                    delta += 256;
                }
                else
                {
                    delta += 1024;
                }
            }

            // With a custom clock, a divisor of 2 and conversion code 1 give an interval of 2 *
            // 1001 = 2002 per temporal reference step.
            if (header.prev_clock_divisor == 0)
            {
                interval = H263_DEFAULT_FRAME_INTERVAL;
            }
            else
            {
                interval = header.prev_clock_divisor * (1000 + header.prev_clock_conversion_code);
            }

            // This runs before the history below is shifted, so the B part's time is measured from
            // the previous P picture's time, not from this picture's.
            if (header.picture_coding_type == PictureType.PbPicture || header.picture_coding_type == PictureType.IPbPicture)
            {
                VideoSeq.pic_time_pb = VideoSeq.prevP_pic_time + header.temporal_reference_B * interval;
            }

            // B pictures are timed from ref_pic_time and leave the history alone; other pictures
            // shift it one step, each field read before it is overwritten.
            if (header.picture_coding_type == PictureType.BPicture)
            {
                time = VideoSeq.ref_pic_time + delta * interval;
            }
            else
            {
                time = VideoSeq.pic_time = VideoSeq.prevP_pic_time + delta * interval;
                VideoSeq.ref_temporal_reference = VideoSeq.prevP_temporal_reference;
                VideoSeq.prevP_temporal_reference = header.temporal_reference;
                VideoSeq.ref_pic_time = VideoSeq.prevP_pic_time;
                VideoSeq.prevP_pic_time = VideoSeq.pic_time;
            }

            switch (header.picture_coding_type)
            {
                case PictureType.IPicture:
                    // Swapping makes the last decoded picture the reference and frees its old
                    // buffer for output; with a B picture pending, nFrame is shown first and the
                    // reference waits in Ppics_to_show.
                    if (VideoSeq.PicIndex != 0)
                    {
                        Swap<Picture>(ref VideoSeq.rFrame, ref VideoSeq.cFrame);
                        if (VideoSeq.Bpics_to_show <= 0)
                        {
                            VideoSeq.vFrame = VideoSeq.rFrame;
                        }
                        else
                        {
                            VideoSeq.vFrame = VideoSeq.nFrame;
                            VideoSeq.Bpics_to_show--;
                            VideoSeq.Ppics_to_show++;
                        }
                    }
                    else
                    {
                        // On the first picture there is no earlier frame to show.
                        VideoSeq.vFrame = null;
                    }
                    status = DecodeIntraPicture();
                    ExtendBorders(VideoSeq.cFrame);
                    VideoSeq.cFrame.Type = VideoSeq.VideoPicture.picture_coding_type;
                    VideoSeq.cFrame.Time = time;
                    // rTime and nTime keep the times of the previous and current anchors, which
                    // the B case uses for TRB and TRD.
                    VideoSeq.rTime = VideoSeq.nTime;
                    VideoSeq.nTime = time;
                    break;

                case PictureType.PPicture:
                    Swap<Picture>(ref VideoSeq.rFrame, ref VideoSeq.cFrame);
                    if (VideoSeq.Bpics_to_show <= 0)
                    {
                        VideoSeq.vFrame = VideoSeq.rFrame;
                    }
                    else
                    {
                        VideoSeq.vFrame = VideoSeq.nFrame;
                        VideoSeq.Bpics_to_show--;
                        VideoSeq.Ppics_to_show++;
                    }
                    VideoSeq.cFrame.Allocate();
                    // When resampling is on, the reference is warped into bFrame and that copy is
                    // used instead of rFrame.
                    if (header.Modes.resample != 0 || header.ImplicitResample != 0)
                    {
                        WarpFrame(VideoSeq.rFrame, VideoSeq.bFrame, header.ImplicitResample);
                        reference = VideoSeq.bFrame;
                    }
                    else
                    {
                        reference = VideoSeq.rFrame;
                    }
                    // refFrame keeps this reference so a later B picture can reuse it when
                    // DetectWarpChange finds no change.
                    VideoSeq.refFrame = reference;
                    status = DecodePicture(reference);
                    ExtendBorders(VideoSeq.cFrame);
                    VideoSeq.cFrame.Type = VideoSeq.VideoPicture.picture_coding_type;
                    VideoSeq.cFrame.Time = time;
                    VideoSeq.rTime = VideoSeq.nTime;
                    VideoSeq.nTime = time;
                    break;

                case PictureType.IPbPicture:
                case PictureType.PbPicture:
                    Swap<Picture>(ref VideoSeq.rFrame, ref VideoSeq.cFrame);
                    // With no pending B picture, rFrame is shown and the counter is raised;
                    // otherwise the pending picture in nFrame is swapped into bFrame and shown,
                    // and the reference is deferred.
                    if (VideoSeq.Bpics_to_show <= 0)
                    {
                        VideoSeq.vFrame = VideoSeq.rFrame;
                        VideoSeq.Bpics_to_show++;
                    }
                    else
                    {
                        Swap<Picture>(ref VideoSeq.nFrame, ref VideoSeq.bFrame);
                        VideoSeq.vFrame = VideoSeq.bFrame;
                        VideoSeq.Ppics_to_show++;
                    }
                    if (header.Modes.resample != 0 || header.ImplicitResample != 0)
                    {
                        WarpFrame(VideoSeq.rFrame, VideoSeq.aFrame, header.ImplicitResample);
                        reference = VideoSeq.aFrame;
                    }
                    else
                    {
                        reference = VideoSeq.rFrame;
                    }
                    VideoSeq.refFrame = reference;
                    status = DecodePicture(reference);
                    ExtendBorders(VideoSeq.cFrame);
                    VideoSeq.cFrame.Type = VideoSeq.VideoPicture.picture_coding_type;
                    // nFrame gets the same type but the B part's own time, pic_time_pb, computed
                    // above.
                    VideoSeq.nFrame.Type = VideoSeq.VideoPicture.picture_coding_type;
                    VideoSeq.cFrame.Time = time;
                    VideoSeq.nFrame.Time = VideoSeq.pic_time_pb;
                    VideoSeq.rTime = VideoSeq.nTime;
                    VideoSeq.nTime = time;
                    break;

                case PictureType.BPicture:
                {
                    Picture warped;
                    // TRB and TRD are distances from the previous anchor: with rTime 1000, nTime
                    // 3000 and time 2000, TRB is 1000 and TRD is 2000.
                    VideoSeq.TRB = (int)(time - VideoSeq.rTime);
                    VideoSeq.TRD = (int)(VideoSeq.nTime - VideoSeq.rTime);
                    // Layer number 1 is the base layer; higher numbers index enhLayers from 0, so
                    // layer 2 uses enhLayers[0].
                    layer = header.EnhancementLayerNumber != 1 ? VideoSeq.enhLayers[header.EnhancementLayerNumber - 2] : null;
                    if (header.EnhancementLayerNumber != 1)
                    {
                        warped = layer.a_Frame;
                        if (header.ref_layer_num != 1)
                        {
                            reference = VideoSeq.enhLayers[header.ref_layer_num - 2].r_Frame;
                        }
                        else
                        {
                            reference = VideoSeq.rFrame;
                        }
                    }
                    else
                    {
                        // In the base layer a pending B picture is moved from nFrame into bFrame
                        // so the new one can be decoded into nFrame.
                        if (VideoSeq.Bpics_to_show > 0)
                        {
                            Swap<Picture>(ref VideoSeq.bFrame, ref VideoSeq.nFrame);
                        }
                        reference = VideoSeq.rFrame;
                        warped = VideoSeq.aFrame;
                    }
                    if (header.Modes.resample != 0 || header.ImplicitResample != 0)
                    {
                        int changed = 0;
                        // If the warp has not changed, the previously warped reference is reused;
                        // otherwise the reference is warped again into the chosen buffer.
                        DetectWarpChange(ref changed, VideoSeq, header);
                        if (changed == 0)
                        {
                            if (header.EnhancementLayerNumber == 1)
                            {
                                reference = VideoSeq.refFrame;
                            }
                            else
                            {
                                reference = VideoSeq.enhLayers[header.ref_layer_num - 2].a_Frame;
                            }
                        }
                        else
                        {
                            WarpFrame(reference, warped, header.ImplicitResample);
                            reference = warped;
                        }
                    }
                    status = DecodeBidirectionalPicture(layer, reference);
                    if (header.EnhancementLayerNumber != 1)
                    {
                        layer.n_Frame.Type = header.picture_coding_type;
                        layer.n_Frame.Time = time;
                        layer.v_Frame = layer.n_Frame;
                    }
                    else
                    {
                        VideoSeq.nFrame.Type = VideoSeq.VideoPicture.picture_coding_type;
                        VideoSeq.nFrame.Time = time;
                        // When two B pictures are held, the one with the earlier time is moved
                        // into bFrame and shown first.
                        if (VideoSeq.Bpics_to_show <= 0)
                        {
                            VideoSeq.vFrame = VideoSeq.nFrame;
                        }
                        else
                        {
                            if (time < VideoSeq.bFrame.Time)
                            {
                                Swap<Picture>(ref VideoSeq.bFrame, ref VideoSeq.nFrame);
                            }
                            VideoSeq.vFrame = VideoSeq.bFrame;
                        }
                    }
                    break;
                }

                case PictureType.EiPicture:
                    layer = VideoSeq.enhLayers[header.EnhancementLayerNumber - 2];
                    Swap<Picture>(ref layer.r_Frame, ref layer.c_Frame);
                    // The first picture of a layer has nothing earlier to show.
                    if (layer.picIndex == 0)
                    {
                        layer.v_Frame = null;
                    }
                    else
                    {
                        layer.v_Frame = layer.r_Frame;
                    }
                    // A reference layer number of 1 selects the base layer's current picture;
                    // higher numbers pick that enhancement layer's current frame.
                    if (header.ref_layer_num == 1)
                    {
                        baseReference = VideoSeq.cFrame;
                    }
                    else
                    {
                        baseReference = VideoSeq.enhLayers[header.ref_layer_num - 2].c_Frame;
                    }
                    // For any scalability type other than 2, the base picture goes to
                    // FindBestMatch with layer.n_Frame, which becomes l_Frame; a failing status is
                    // reported and returned at once, so prev_pic_type is not updated.
                    if (header.Format.scalability_type != 2)
                    {
                        layer.l_Frame = layer.n_Frame;
                        if ((status = FindBestMatch(baseReference, layer.l_Frame, header.Format.scalability_type)) != SuccessCode)
                        {
                            ReportError(StringTableA.GetString(289419372));
                            return status;
                        }
                    }
                    else
                    {
                        layer.l_Frame = baseReference;
                    }
                    status = DecodeEiPicture(layer);
                    ExtendBorders(layer.c_Frame);
                    layer.c_Frame.Type = header.picture_coding_type;
                    layer.c_Frame.Time = time;
                    break;

                case PictureType.EpPicture:
                    layer = VideoSeq.enhLayers[header.EnhancementLayerNumber - 2];
                    Swap<Picture>(ref layer.r_Frame, ref layer.c_Frame);
                    layer.v_Frame = layer.r_Frame;
                    // Unlike Ei pictures, Ep pictures also predict from the layer's own previous
                    // picture, warped into a_Frame when resampling is on.
                    if (header.Modes.resample != 0 || header.ImplicitResample != 0)
                    {
                        WarpFrame(layer.r_Frame, layer.a_Frame, header.ImplicitResample);
                        reference = layer.a_Frame;
                    }
                    else
                    {
                        reference = layer.r_Frame;
                    }
                    if (header.ref_layer_num == 1)
                    {
                        baseReference = VideoSeq.cFrame;
                    }
                    else
                    {
                        baseReference = VideoSeq.enhLayers[header.ref_layer_num - 2].c_Frame;
                    }
                    if (header.Format.scalability_type != 2)
                    {
                        layer.l_Frame = layer.n_Frame;
                        if ((status = FindBestMatch(baseReference, layer.l_Frame, header.Format.scalability_type)) != SuccessCode)
                        {
                            ReportError(XorStringDecoderB.Decode(289419371));
                            return status;
                        }
                    }
                    else
                    {
                        layer.l_Frame = baseReference;
                    }
                    status = DecodeEnhancementPicture(layer, reference);
                    ExtendBorders(layer.c_Frame);
                    layer.c_Frame.Type = header.picture_coding_type;
                    layer.c_Frame.Time = time;
                    break;

                case PictureType.PUnReferencedPicture:
                    // The pending picture moves into nFrame and is shown.
                    Swap<Picture>(ref VideoSeq.bFrame, ref VideoSeq.nFrame);
                    VideoSeq.vFrame = VideoSeq.nFrame;
                    // This swap makes cFrame the output buffer while the latest reference is read
                    // through nFrame; swapping back after decoding leaves the new picture in
                    // nFrame and the reference in cFrame, so later pictures never predict from it.
                    Swap<Picture>(ref VideoSeq.cFrame, ref VideoSeq.nFrame);
                    reference = VideoSeq.nFrame;
                    status = DecodePicture(reference);
                    VideoSeq.cFrame.Type = VideoSeq.VideoPicture.picture_coding_type;
                    VideoSeq.cFrame.Time = time;
                    Swap<Picture>(ref VideoSeq.cFrame, ref VideoSeq.nFrame);
                    break;
            }

            // Layer n is recorded at index n - 1, so the base layer (1) and any value of 0 or
            // below share index 0.
            if (header.EnhancementLayerNumber <= 0)
            {
                VideoSeq.prev_pic_type[0] = header.picture_coding_type;
            }
            else
            {
                VideoSeq.prev_pic_type[header.EnhancementLayerNumber - 1] = header.picture_coding_type;
            }
            return status;
        }

        /// <summary>
        /// Reads one variable-length macroblock type code and writes the type to mbType and a small
        /// value to pattern; on an invalid escape it returns ErrorCode without writing either
        /// output.
        /// </summary>
        private int ReadMacroblockType(ref MacroBlockType mbType, ref int pattern, int mode)
        {
            MacroBlockType type;
            int value;
            uint code = BitStream.PeekBits(9);
            // A leading 1 bit is a one-bit code for Inter with value 0.
            if (code >= 256u)
            {
                type = MacroBlockType.Inter;
                value = 0;
                BitStream.SkipBits(1);
            }
            else if (code != 0u)
            {
                // Any other code not all zeros is looked up by its 9-bit prefix; the bit table
                // gives the code's true length, so only that many bits are consumed.
                type = (MacroBlockType)MacroblockTypeTable[code];
                value = MacroblockCountTable[code];
                BitStream.SkipBits(MacroblockBitsTable[code]);
            }
            else
            {
                // Nine zero bits are an escape followed by a 4-bit suffix that must begin with 1.
                BitStream.SkipBits(9);
                code = BitStream.PeekBits(4);
                if (code < 8u)
                {
                    ReportError(StringTable.GetString(289419373));
                    return ErrorCode;
                }
                if (code >= 12u)
                {
                    // A suffix of the form 11xx consumes 4 bits and uses its low two bits as the
                    // value, with 0 mapped to 1: 1101 gives 1, 1100 gives 1, 1111 gives 3.
                    if ((code & 3u) != 0u)
                    {
                        value = (int)code & 3;
                    }
                    else
                    {
                        value = 1;
                    }
                    BitStream.SkipBits(4);
                }
                else
                {
                    // A suffix of the form 10xx consumes only its first 2 bits and gives value 0.
                    value = 0;
                    BitStream.SkipBits(2);
                }
                type = MacroBlockType.Inter4VQ;
            }
            mbType = type;
            pattern = value;
            return SuccessCode;
        }
    }
}

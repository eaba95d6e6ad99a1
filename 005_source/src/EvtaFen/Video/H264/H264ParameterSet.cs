/*
 * Parses an H.264 sequence parameter set taken from an SDP sprop-parameter-sets value to recover
 * the coded picture size, cropping, profile and level. The constructor splits and base64-decodes
 * the SPS and PPS, keeps the raw SPS for later parsing, and builds a start-code-prefixed copy of
 * both as bytes and as hex text. GetMetrics strips emulation-prevention bytes from the SPS, wraps
 * the result in a bit reader held in a field, and walks the SPS syntax in order. The Exp-Golomb
 * helpers and scaling-list readers all pull from that shared reader. An out-of-range field makes
 * GetMetrics return null instead of metrics.
 */
using System;
using System.IO;
using App.Compression.Motion;

namespace EvtaFen.Video.H264
{
    public class H264ParameterSet
    {
        /// <summary>
        /// Bit reader over the unescaped SPS, replaced on each GetMetrics call and consumed in
        /// order by every Parse helper, so helper calls must follow SPS field order exactly.
        /// </summary>
        BitReader2 bsp;

        #region Vars
        /// <summary>
        /// Example: chroma_format_idc 1 (4:2:0) gives a horizontal crop unit of 2, so a left offset
        /// of 4 removes 8 pixel columns.
        /// </summary>
        long[] MinCoeffPos = { 1, 2, 2, 1 };   // crop unit x by chroma_format_idc
        /// <summary>
        /// For 4:2:0 the vertical unit is 2, and the Height formula doubles it again for
        /// field-coded streams.
        /// </summary>
        long[] MinRunPos = { 1, 2, 1, 1 };     // crop unit y by chroma_format_idc
        /// <summary>
        /// Maps scan position j to the raster index inside a 4x4 block; the one-row 2D shape means
        /// lookups always use row 0.
        /// </summary>
        int[,] ZigZag_4x4 = { { 0, 1, 4, 8, 5, 2, 3, 6, 9, 12, 13, 10, 7, 11, 14, 15 } };
        int[,] ZigZag_8x8 = { { 0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28, 35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 } };
        /// <summary>
        /// Receives the most recent 4x4 scaling list in raster order; each list parsed overwrites
        /// entries written by the one before.
        /// </summary>
        byte[] pZigZag_4x4 = new byte[16];
        byte[] pZigZag_8x8 = new byte[64];

        /// <summary>
        /// Indexes both crop-unit tables, which is why values outside 0..3 are rejected before use.
        /// </summary>
        long chroma_format_idc = 0;
        bool separate_colour_plane_flag = false;
        long num_ref_frames;
        /// <summary>
        /// Assigned only when frame_cropping_flag is set, so they keep their prior values (zero
        /// initially) otherwise.
        /// </summary>
        long frame_cropping_rect_left_offset;
        long frame_cropping_rect_right_offset;
        long frame_cropping_rect_top_offset;
        long frame_cropping_rect_bottom_offset;
        #endregion

        public long Width;
        public long Height;
        public long Profile;
        public long Level;

        string ParameterSetString;
        /// <summary>
        /// Raw SPS bytes without a start code and still containing emulation-prevention bytes;
        /// GetMetrics parses from this.
        /// </summary>
        byte[] ParameterSetByte;
        /// <summary>
        /// SPS and PPS, each prefixed with 00 00 01, laid end to end; returned by
        /// NormalizedParameterSet and written by Write.
        /// </summary>
        byte[] hsPPS;
        byte[] Reformatted;
        string ReformattedString;

        /// <summary>
        /// Takes the sprop-parameter-sets value of an SDP fmtp line: base64 SPS, comma, base64 PPS.
        /// </summary>
        public H264ParameterSet(string parameterSets)
        {
            ParameterSetString = parameterSets;
            // Decoding happens here, so a value with no comma or with invalid base64 throws from
            // the constructor rather than from GetMetrics.
            ParseParameterSetString();
        }

        /// <summary>
        /// Gets H264Metrics for this resource stream based on the parameter set data stored in the stream.
        /// </summary>
        public H264Metrics GetMetrics()
        {
            MemoryStream r = new MemoryStream();
            int zeroCount = 0;
            // In the NAL payload any 0x03 that follows two zero bytes is an inserted escape and is
            // dropped. Example: 00 00 03 01 becomes 00 00 01.
            foreach (byte b in ParameterSetByte)
            {
                if (zeroCount >= 2 && b == 0x03)
                {
                    // The counter restarts after a dropped byte, so 00 00 03 00 00 03 drops both
                    // escapes but keeps the zeros between them.
                    zeroCount = 0;	// emulation_prevention_three_byte
                    continue;
                }
                r.WriteByte(b);
                zeroCount = (b == 0x00) ? zeroCount + 1 : 0;
            }
            // Rewind so the reader starts at the NAL header byte.
            r.Position = 0;

            bsp = new BitReader2(r);

            // Reset on every call because profiles outside the list below never read this field,
            // yet the crop-unit lookups depend on it.
            chroma_format_idc = 0x01;               // 4:2:0 unless signalled otherwise

            bsp.ReadBits(8);	// skip the forbidden bit, nal_ref_idc, nal_unit_type
            /**** Start SPS ****/

            /**** Start Sequence parameter set ****/
            Profile = bsp.ReadBits(8);	// profile_idc
            bsp.ReadBit();		// constraint_set0_flag
            bsp.ReadBit();		// constraint_set1_flag
            bsp.ReadBit();		// constraint_set2_flag
            bsp.ReadBit();		// constraint_set3_flag
            bsp.ReadBits(4);	// skip the reserved zero 4 bits
            Level = bsp.ReadBits(8);	// level_idc

            // Value discarded; the call only advances the reader.
            ParseGolomb();		// seq_parameter_set_id

            // Only these profile_idc values carry chroma format, bit depth and scaling matrix
            // fields; for any other value the SPS continues directly with
            // log2_max_frame_num_minus4.
            if (Profile == 100 ||
                Profile == 110 ||
                Profile == 122 ||
                Profile == 144 ||
                Profile == 244 ||
                Profile == 44 ||
                Profile == 83 ||
                Profile == 86 ||
                Profile == 118 ||
                Profile == 128 ||
                Profile == 138 ||
                Profile == 139 ||
                Profile == 134 ||
                Profile == 135)
            {
                // chroma_format_idc
                chroma_format_idc = ParseGolomb();
                // A negative value means ParseGolomb hit its 31-zero limit; anything above 3 would
                // index past the crop-unit tables.
                if (chroma_format_idc < 0 || chroma_format_idc > 3)
                    return null;

                if (chroma_format_idc == 3)
                    separate_colour_plane_flag = bsp.ReadBit();

                // Bit depths are checked only for range and do not feed the size calculation.
                long bit_depth_luma = ParseGolomb() + 8;	// bit_depth_luma_minus8
                long bit_depth_chroma = ParseGolomb() + 8;	// bit_depth_chroma_minus8
                if (bit_depth_chroma > 16 || bit_depth_luma > 16)
                    return null;

                bsp.ReadBit();	// qpprime_y_zero_transform_bypass_flag
                // The lists are read only to move the reader past them, so the fields after them
                // line up.
                if (bsp.ReadBit())	// seq_scaling_matrix_present_flag
                {
                    for (int i = 0; i < 6; i++)
                        if (bsp.ReadBit())	// seq_scaling_list_present_flag
                            ParseScalingList4x4();

                    // Eight-by-eight lists number 2, or 6 when chroma_format_idc is 3.
                    for (int i = 0; i < ((chroma_format_idc != 3) ? 2 : 6); i++)
                        if (bsp.ReadBit())	// seq_scaling_list_present_flag
                            ParseScalingList8x8();
                }
            }

            ParseGolomb();		// log2_max_frame_num_minus4

            // Type 2 has no extra fields, so only types 0 and 1 consume bits here.
            long pic_order_cnt_type = ParseGolomb();
            if (pic_order_cnt_type == 0)			// pic_order_cnt_type
                ParseGolomb();	// log2_max_pic_order_cnt_lsb
            else if (pic_order_cnt_type == 1)		// pic_order_cnt_type
            {
                bsp.ReadBit();	// delta_pic_order_always_zero_flag
                ParseGolomb();	// offset_for_non_ref_pic
                ParseGolomb();	// offset_for_top_to_bottom_field
                long NumRefFramesInPicOrderCntCycle = ParseGolomb();// num_ref_frames_in_pic_order_cnt_cycle
                // The 255 bound keeps a corrupt count from driving the loop; a -1 failure from
                // ParseGolomb is rejected here too.
                if (NumRefFramesInPicOrderCntCycle < 0 || NumRefFramesInPicOrderCntCycle > 255)
                    return null;
                for (int i = 0; i < NumRefFramesInPicOrderCntCycle; i++)
                    ParseLevame();	// offset_for_ref_frame
            }

            num_ref_frames = ParseGolomb();		// num_ref_frames
            bsp.ReadBit();		// gaps_in_frame_num_value_allowed_flag

            /**** Start PicSizeInOfMbs ****/
            long pic_width_in_mbs = ParseGolomb() + 1;
            // Both sizes are coded as minus-1 values; ParseGolomb's -1 failure result becomes 0
            // and is rejected below.
            long pic_height_in_map_units = ParseGolomb() + 1;
            if (pic_width_in_mbs <= 0 || pic_height_in_map_units <= 0)
                return null;
            long frame_mbs_only_flag = bsp.ReadBit() ? 1 : 0;
            // With frame_mbs_only_flag 0 map units are field pairs, so the count is doubled into
            // frame macroblock rows. Example: 34 map units give 68 rows.
            pic_height_in_map_units = (2 - frame_mbs_only_flag) * pic_height_in_map_units;
            /**** Start End ****/

            if (frame_mbs_only_flag == 0)
                bsp.ReadBit();	// mb_adaptive_frame_field_flag

            bsp.ReadBit();		// direct_8x8_inference_flag
            if (bsp.ReadBit())	// frame_cropping_flag
            {
                frame_cropping_rect_left_offset = ParseGolomb();
                frame_cropping_rect_right_offset = ParseGolomb();
                frame_cropping_rect_top_offset = ParseGolomb();
                frame_cropping_rect_bottom_offset = ParseGolomb();
                if (frame_cropping_rect_left_offset < 0 ||
                    frame_cropping_rect_right_offset < 0 ||
                    frame_cropping_rect_top_offset < 0 ||
                    frame_cropping_rect_bottom_offset < 0)
                    return null;
            }

            // Only the presence flag is read; nothing after it is needed for the size.
            bsp.ReadBit();		// vui_parameters_present_flag

            // Calc coded video resolution and display resolution
            Width = pic_width_in_mbs * 16 -
               MinCoeffPos[chroma_format_idc] * (frame_cropping_rect_left_offset + frame_cropping_rect_right_offset);

            // Example for 1080p 4:2:0 progressive: 120 MBs wide gives 1920 with no horizontal
            // crop; 68 MBs high gives 1088, and a bottom offset of 4 removes 2*1*4 = 8 rows,
            // leaving 1080.
            Height = pic_height_in_map_units * 16 -
               MinRunPos[chroma_format_idc] * (2 - frame_mbs_only_flag) *
               (frame_cropping_rect_top_offset + frame_cropping_rect_bottom_offset);

            // The upper bounds keep the int casts below from truncating.
            if (Width <= 0 || Height <= 0 || Width > int.MaxValue || Height > int.MaxValue)
                return null;

            H264Metrics m = new H264Metrics();
            m.Crop_Left = (int)frame_cropping_rect_left_offset;
            m.Crop_Right = (int)frame_cropping_rect_right_offset;
            m.Crop_Top = (int)frame_cropping_rect_top_offset;
            m.Crop_Bottom = (int)frame_cropping_rect_bottom_offset;
            m.PixelWidth = (int)Width;
            m.PixelHeight = (int)Height;
            // profile_idc is cast straight into the enum, so values with no named member still
            // convert.
            m.Profile = (H264Profile)(int)Profile;
            m.Level = (int)Level;
            return m;
        }

        /// <summary>
        /// Write the parameter set to a stream.
        /// </summary>
        public int Write(Stream stream)
        {
            // Writes both start-code-prefixed sets and returns the number of bytes written.
            stream.Write(NormalizedParameterSet, 0, NormalizedParameterSet.Length);
            return NormalizedParameterSet.Length;
        }

        /// <summary>
        /// Gets the parameter set as a normalized byte array.
        /// </summary>
        public byte[] NormalizedParameterSet
        {
            get { return hsPPS; }
        }

        /// <summary>
        /// Gets the normalized parameter set as a hex string.
        /// </summary>
        public string NormalizedParameterSetString
        {
            get { return this.ReformattedString; }
        }

        /// <summary>
        /// $long ParseGolomb()
        /// </summary>        
        long ParseGolomb()
        {
            // Unsigned Exp-Golomb: count zero bits up to the first 1, then read that many bits.
            // Example: 00101 has two zeros and suffix 01, so (1 | 4) - 1 = 4; a lone 1 bit yields
            // 0.
            int LeadingZeroBits = 0;
            long codeNum = 0;

            // read leading zero bits
            while (!bsp.ReadBit())
            {
                // Returns -1 after more than 31 zeros, which callers treat as a parse failure.
                if (++LeadingZeroBits > 31)
                    return -1;
            }

            // read xi prefix bits
            if (LeadingZeroBits > 0)
            {
                codeNum = bsp.ReadBits(LeadingZeroBits);

                // calc codeNum
                codeNum = (codeNum | (1L << LeadingZeroBits)) - 1;
            }

            return codeNum;
        }

        /// <summary>
        /// $long ParseLevame()
        /// </summary>        
        long ParseLevame()
        {
            // Signed Exp-Golomb: codeNum is decoded as in ParseGolomb, then odd values map to
            // positive and even to non-positive, so 0,1,2,3,4 become 0,1,-1,2,-2.
            int LeadingZeroBits = 0;
            long codeNum = 0;

            // read leading zero bits
            while (!bsp.ReadBit())
            {
                if (++LeadingZeroBits > 31)
                    return int.MinValue;
            }

            // read xi prefix bits
            if (LeadingZeroBits > 0)
            {
                codeNum = bsp.ReadBits(LeadingZeroBits);

                // calc codeNum
                codeNum = (codeNum | (1L << LeadingZeroBits)) - 1;
            }

            if (codeNum % 2 == 0)
                return (codeNum / 2) * -1;
            else
                return (codeNum + 1) / 2;
        }

        /// <summary>
        /// void ParseScalingList4x4()
        /// </summary>        
        void ParseScalingList4x4()
        {
            // Each list starts from a predicted scale of 8; signed deltas are added and wrapped
            // modulo 256.
            long lastScale = 8;
            long nextScale = 8;

            int i, j = 0;
            // Parse 4x4 scale list
            for (i = 0; i < 16; i++)
            {
                // Parse delta scale value
                if (nextScale != 0)
                {
                    
                    // Get it as a signed byte
                    int nextVal = (int)ParseLevame();


                    if (nextVal < -128 || nextVal > 127)
                        return;

                    // Example: lastScale 8 and delta -8 give 0; a zero nextScale stops further
                    // reads, and every remaining entry repeats lastScale.
                    nextScale = (lastScale + nextVal + 256) & 0xff;
                }

                // Set scale value
                pZigZag_4x4[ZigZag_4x4[0, j]] = (byte)((nextScale == 0) ? lastScale : nextScale);
                // lastScale follows the stored value, so after a zero result it keeps the previous
                // scale.
                lastScale = pZigZag_4x4[ZigZag_4x4[0, j]];
                j++;
            }
        }

        /// <summary>
        /// void ParseScalingList8x8()
        /// </summary>        
        void ParseScalingList8x8()
        {
            // Same delta scheme as ParseScalingList4x4, over 64 entries placed through the 8x8
            // scan table.
            long lastScale = 8;
            long nextScale = 8;
            int j = 0;
            for (int i = 0; i < 64; i++)
            {
                // Parse delta scale value
                if (nextScale != 0)
                {
                    // Get it as a signed byte
                    int nextVal = (int)ParseLevame();


                    if (nextVal < -128 || nextVal > 127)
                        return;

                    nextScale = (lastScale + nextVal + 256) & 0xff;

                }

                // Set scale value
                pZigZag_8x8[ZigZag_8x8[0, j]] = (byte)((nextScale == 0) ? lastScale : nextScale);
                lastScale = pZigZag_8x8[ZigZag_8x8[0, j]];
                j++;
            }
        }

        /// <summary>
        /// void ParseParameterSetString()
        /// </summary>        
        void ParseParameterSetString()
        {
            // Normalize the start code for SPS and PPS to 00 00 01
            byte[] NormalizedStartCode = { 0x00, 0x00, 0x01 };

            // Split it into SPS and PPS
            string[] split = ParameterSetString.Split(',');
            // The first comma-separated part is the SPS and the second the PPS; any further parts
            // are ignored.
            byte[] arSPS = Convert.FromBase64String(split[0]);
            byte[] arPPS = Convert.FromBase64String(split[1]);
            ParameterSetByte = arSPS;

            // Add NAL start codes
            byte[] arNormalizedSPS = new byte[arSPS.Length + NormalizedStartCode.Length];
            byte[] arNormalizedPPS = new byte[arPPS.Length + NormalizedStartCode.Length];
            // The three-byte start code goes ahead of each set's bytes.
            arNormalizedSPS[0] = 0x00;
            arNormalizedSPS[1] = 0x00;
            arNormalizedSPS[2] = 0x01;
            arNormalizedPPS[0] = 0x00;
            arNormalizedPPS[1] = 0x00;
            arNormalizedPPS[2] = 0x01;

            Array.Copy(arSPS, 0, arNormalizedSPS, NormalizedStartCode.Length, arSPS.Length);
            Array.Copy(arPPS, 0, arNormalizedPPS, NormalizedStartCode.Length, arPPS.Length);

            // Concat the two byte arrays together for one normalized pass-in
            hsPPS = new byte[arNormalizedSPS.Length + arNormalizedPPS.Length];
            Array.Copy(arNormalizedSPS, 0, hsPPS, 0, arNormalizedSPS.Length);
            Array.Copy(arNormalizedPPS, 0, hsPPS, arNormalizedSPS.Length, arNormalizedPPS.Length);

            // Hex text is uppercase with the dashes from BitConverter removed, e.g. 00-00-01
            // becomes 000001, and the two sets are joined by a comma.
            ReformattedString = string.Format(
                "{0},{1}",
                BitConverter.ToString(arNormalizedSPS).Replace("-", ""),
                BitConverter.ToString(arNormalizedPPS).Replace("-", ""));
        }
    }
}

/*
 * Resamples a reference picture into a target picture of a different size. It can halve it, double
 * it, or map it through four warp vectors from the current picture header. After resampling, the
 * target is padded out to macroblock-aligned width and height, and its borders are extended. The
 * warp vectors and fill settings are then copied into the video sequence, so that DetectWarpChange
 * can compare the next picture header against them. FindBestMatch separately runs
 * InterpolateRegion over the macroblock-aligned area of all three planes.
 */
using H263Codec2;
using Model;
using MediaCodec.MotionCore;

namespace H263Codec
{
    internal partial class H263Encoder : MotionCompensator
    {
        /// <summary>
        /// 将图像的宽和高补齐到宏块大小的倍数。
        /// 填充模式0用指定颜色，1用黑色，2用灰色，3复制边缘像素。
        /// </summary>
        /// <param name="picture">要补齐的图像</param>
        /// <param name="fillMode">填充方式</param>
        /// <param name="fillColor">填充颜色（Y, Cb, Cr）</param>
        private void ReconstructMacroblock(Picture picture, int fillMode, int[] fillColor)
        {
            int row, col, i;
            int width, height;
            int offset, offsetCr;
            byte edge, edgeCb, edgeCr;
            // Luma fill holds four bytes because the right-edge loop writes four luma samples per
            // step. Chroma uses only its first two entries because its loop writes two per step.
            // For a fillMode outside 0–3, these arrays keep their zero defaults.
            byte[] lumaFill = new byte[4];
            byte[] cbFill = new byte[4];
            byte[] crFill = new byte[4];

            if (fillMode == 0)
            {
                //指定的颜色
                byte colorY = (byte)fillColor[0];
                byte colorCb = (byte)fillColor[1];
                byte colorCr = (byte)fillColor[2];
                for (i = 0; i < 4; i++)
                    lumaFill[i] = colorY;
                for (i = 0; i < 2; i++)
                    cbFill[i] = colorCb;
                for (i = 0; i < 2; i++)
                    crFill[i] = colorCr;
            }
            else if (fillMode == 1)
            {
                //黑色
                for (i = 0; i < 4; i++)
                    lumaFill[i] = 16;
                for (i = 0; i < 2; i++)
                    cbFill[i] = 128;
                for (i = 0; i < 2; i++)
                    crFill[i] = 128;
            }
            else if (fillMode == 2)
            {
                //灰色
                for (i = 0; i < 4; i++)
                    lumaFill[i] = 128;
                for (i = 0; i < 2; i++)
                    cbFill[i] = 128;
                for (i = 0; i < 2; i++)
                    crFill[i] = 128;
            }

            width = picture.Width;
            height = picture.Height;
            // Each row's offset starts at the first column just past the picture width. The edge
            // sample read below is the last real pixel of that row.
            offset = picture.PredOffsetY + width;
            // Right-side padding runs only when the width has bits set under the mask, meaning it
            // is not aligned.
            if ((width & H263e_ASPECT_RATIO_EXTPAR) != 0)
            {
                //右边补齐亮度
                for (row = 0; row < height; row++)
                {
                    edge = picture.PlaneY[offset - 1];
                    // Mode 3 reloads the fill bytes for every row, so each row is extended with
                    // its own last pixel.
                    if (fillMode == 3)
                    {
                        for (i = 0; i < 4; i++)
                            lumaFill[i] = edge;
                    }
                    for (col = 0; col < 16 - (width & H263e_ASPECT_RATIO_EXTPAR); col += 4)
                    {
                        picture.PlaneY[offset + col] = lumaFill[0];
                        picture.PlaneY[offset + col + 1] = lumaFill[1];
                        picture.PlaneY[offset + col + 2] = lumaFill[2];
                        picture.PlaneY[offset + col + 3] = lumaFill[3];
                    }
                    offset += picture.StepY;
                }

                //右边补齐色度
                width >>= 1;
                height >>= 1;
                offset = picture.PredOffsetCb + width;
                offsetCr = picture.PredOffsetCr + width;
                for (row = 0; row < height; row++)
                {
                    edgeCb = picture.PlaneCb[offset - 1];
                    edgeCr = picture.PlaneCr[offsetCr - 1];
                    if (fillMode == 3)
                    {
                        for (i = 0; i < 2; i++)
                            cbFill[i] = edgeCb;
                        for (i = 0; i < 2; i++)
                            crFill[i] = edgeCr;
                    }
                    for (col = 0; col < 8 - (width & 7); col += 2)
                    {
                        picture.PlaneCb[offset + col] = cbFill[0];
                        picture.PlaneCb[offset + col + 1] = cbFill[1];
                        picture.PlaneCr[offsetCr + col] = crFill[0];
                        picture.PlaneCr[offsetCr + col + 1] = crFill[1];
                    }
                    offset += picture.StepCb;
                    offsetCr += picture.StepCr;
                }
            }

            //下边补齐亮度
            offset = picture.PredOffsetY + picture.Height * picture.StepY;
            // An aligned height returns here, which also skips chroma bottom padding.
            if ((picture.Height & H263e_ASPECT_RATIO_EXTPAR) == 0)
                return;

            width = picture.Width;
            height = picture.Height;
            for (row = 0; row < 16 - (height & H263e_ASPECT_RATIO_EXTPAR); row++)
            {
                if (fillMode == 3)
                    CopyBytes(picture.PlaneY, offset - picture.StepY, picture.PlaneY, offset, (width + H263e_ASPECT_RATIO_EXTPAR) & -16);
                else
                    this.FillBytes2(lumaFill[0], picture.PlaneY, offset, (width + H263e_ASPECT_RATIO_EXTPAR) & -16);
                offset += picture.StepY;
            }

            //下边补齐色度
            width >>= 1;
            height >>= 1;
            offset = picture.PredOffsetCb + height * picture.StepCb;
            offsetCr = picture.PredOffsetCr + height * picture.StepCr;
            // (width + 7) & -8 rounds the chroma width up to a multiple of 8. For example, 44
            // becomes 51 & -8, which is 48, matching the right padding.
            for (row = 0; row < 8 - (height & 7); row++)
            {
                if (fillMode == 3)
                {
                    CopyBytes(picture.PlaneCb, offset - picture.StepCb, picture.PlaneCb, offset, (width + 7) & -8);
                    CopyBytes(picture.PlaneCr, offsetCr - picture.StepCr, picture.PlaneCr, offsetCr, (width + 7) & -8);
                }
                else
                {
                    this.FillBytes2(cbFill[0], picture.PlaneCb, offset, (width + 7) & -8);
                    this.FillBytes2(crFill[0], picture.PlaneCr, offsetCr, (width + 7) & -8);
                }
                offset += picture.StepCb;
                offsetCr += picture.StepCr;
            }
        }

        private void ExtendBorders(Picture picture)
        {
            // Sizes are taken from the macroblock counts, not from Width and Height. WarpFrame
            // therefore calls this after ReconstructMacroblock has filled the area up to
            // macroblock alignment.
            int lumaWidth = picture.MbPerRow * 16;
            int lumaHeight = picture.MbPerCol * 16;
            int chromaWidth = picture.MbPerRow * 8;
            int chromaHeight = picture.MbPerCol * 8;

            this.PadBlockBorders(picture.AnchorY, 0, lumaWidth, lumaHeight, 16, picture.StepY);
            this.PadBlockBorders(picture.AnchorCb, 0, chromaWidth, chromaHeight, 8, picture.StepCb);
            this.PadBlockBorders(picture.AnchorCr, 0, chromaWidth, chromaHeight, 8, picture.StepCr);
        }

        /// <summary>
        /// 根据转变矩阵和图像大小，把参考图像变换到目标图像。
        /// </summary>
        /// <param name="reference">参考图像</param>
        /// <param name="target">目标图像</param>
        /// <param name="skipWarpCheck">非0时不检查转变矩阵</param>
        private int WarpFrame(Picture reference, Picture target, int skipWarpCheck)
        {
            PictureHeader VideoPicture = VideoSeq.VideoPicture;
            MotionVector[] warpParams = VideoPicture.warpParams;

            Dimensions refSize = new Dimensions();
            Dimensions targetSize = new Dimensions();

            refSize.height = reference.Height;
            refSize.width = reference.Width;
            targetSize.height = target.Height;
            targetSize.width = target.Width;

            // The picture counts as warped only if the check is not skipped and at least one of
            // the eight vector components is non-zero. Any non-zero component makes the OR
            // non-zero.
            bool warped = skipWarpCheck == 0
                && (warpParams[0].dx | warpParams[0].dy | warpParams[1].dx | warpParams[1].dy
                    | warpParams[2].dx | warpParams[2].dy | warpParams[3].dx | warpParams[3].dy) != 0;

            // The fast halving path needs no warp and an exact 2:1 ratio in both directions. For
            // example, a 352x288 reference with a 176x144 target takes it.
            if (!warped && reference.Width == 2 * target.Width && reference.Height == 2 * target.Height)
            {
                //缩小一半
                this.DownsamplePlane(reference.PlaneY, reference.PredOffsetY, reference.StepY, refSize, target.PlaneY, target.PredOffsetY, target.StepY, VideoPicture.rtype);

                // refSize is halved after the luma call because the Cb and Cr calls need the
                // chroma plane size of the reference.
                refSize.height = refSize.height >> 1;
                refSize.width = refSize.width >> 1;

                this.DownsamplePlane(reference.PlaneCb, reference.PredOffsetCb, reference.StepCb, refSize,
                    target.PlaneCb, target.PredOffsetCb, target.StepCb, VideoPicture.rtype);
                this.DownsamplePlane(reference.PlaneCr, reference.PredOffsetCr, reference.StepCr, refSize,
                    target.PlaneCr, target.PredOffsetCr, target.StepCr, VideoPicture.rtype);
            }
            else if (!warped && 2 * reference.Width == target.Width && 2 * reference.Height == target.Height)
            {
                //放大一倍
                UpsamplePlane(reference.PlaneY, reference.PredOffsetY, reference.StepY, refSize, target.PlaneY, target.PredOffsetY, target.StepY, VideoPicture.rtype,
                    VideoPicture.FillMode == 3 ? -1
                        : VideoPicture.FillColor[0]);

                refSize.height = refSize.height >> 1;
                refSize.width = refSize.width >> 1;

                UpsamplePlane(reference.PlaneCb, reference.PredOffsetCb, reference.StepCb, refSize,
                    target.PlaneCb, target.PredOffsetCb, target.StepCb, VideoPicture.rtype,
                    VideoPicture.FillMode == 3 ? -1
                        : VideoPicture.FillColor[1]);

                UpsamplePlane(reference.PlaneCr, reference.PredOffsetCr, reference.StepCr, refSize,
                    target.PlaneCr, target.PredOffsetCr, target.StepCr, VideoPicture.rtype,
                    VideoPicture.FillMode == 3 ? -1
                        : VideoPicture.FillColor[2]);
            }
            else
            {
                // Any other size pair, or any non-zero warp, goes through the general path. This
                // is the only path that uses targetSize, the warp vectors, wda and the fill
                // settings.
                this.ReconstructBlocks(reference.PlaneY, reference.PredOffsetY, reference.StepY, refSize,
                    reference.PlaneCb, reference.PredOffsetCb, reference.StepCb, reference.PlaneCr, reference.PredOffsetCr, reference.StepCr,
                    target.PlaneY, target.PredOffsetY, target.StepY, targetSize,
                    target.PlaneCb, target.PredOffsetCb, target.StepCb, target.PlaneCr, target.PredOffsetCr, target.StepCr,
                    warpParams, VideoPicture.wda, VideoPicture.rtype,
                    VideoPicture.FillMode, VideoPicture.FillColor);
            }

            // Padding is needed only when the target width or height has bits under the mask.
            // Border extension runs either way.
            if (((target.Width | target.Height) & H263e_ASPECT_RATIO_EXTPAR) != 0)
                this.ReconstructMacroblock(target, VideoPicture.FillMode, VideoPicture.FillColor);

            this.ExtendBorders(target);
            // Recording the applied settings in the sequence gives DetectWarpChange its baseline
            // for the next picture.
            this.CopyWarpSettings(VideoPicture, VideoSeq);
            // No failure is reported from the resampling calls, so this method always returns
            // SuccessCode.
            return SuccessCode;
        }

        private void CopyWarpSettings(PictureHeader header, VideoSequence sequence)
        {
            int i;
            for (i = 0; i < 4; i++)
            {
                sequence.warpParams[i].dx = header.warpParams[i].dx;
                sequence.warpParams[i].dy = header.warpParams[i].dy;
            }
            // The fill colour is stored only in mode 0. This matches DetectWarpChange, which
            // compares colours only in that mode.
            sequence.fillMode = header.FillMode;
            if (header.FillMode == 0)
            {
                for (i = 0; i < 3; i++)
                    sequence.fillColor[i] = header.FillColor[i];
            }
        }

        /// <summary>
        /// 检查是否转变矩阵（WARPING PARAMETERS）和填充方式、填充颜色有变化
        /// 结果为0（相同）或者1（不同）
        /// </summary>
        /// <param name="changed">检查结果</param>
        /// <param name="sequence">视频序列</param>
        /// <param name="header">当前图像头</param>
        protected void DetectWarpChange(ref int changed, VideoSequence sequence, PictureHeader header)
        {
            int i;
            // The result is 1 when any warp component, the fill mode, or (in mode 0 only) a fill
            // colour component differs, and 0 otherwise. The break leaves the vector loop early,
            // but the fill-mode check still runs.
            changed = 0;
            for (i = 0; i < 4; i++)
            {
                if (sequence.warpParams[i].dx != header.warpParams[i].dx
                    || sequence.warpParams[i].dy != header.warpParams[i].dy)
                {
                    changed = 1;
                    break;
                }
            }

            if (sequence.fillMode != header.FillMode)
                changed = 1;

            // Colours are compared only when the header is in mode 0. Stale sequence colours from
            // an earlier mode are ignored in the other modes.
            if (header.FillMode == 0)
            {
                for (i = 0; i < 3; i++)
                {
                    if (sequence.fillColor[i] != header.FillColor[i])
                    {
                        changed = 1;
                        return;
                    }
                }
            }
        }

        private int FindBestMatch(Picture source, Picture target, int mode)
        {
            Dimensions mbRes = new Dimensions();

            int colourEncoding;
            // Mode 3 maps to 1, mode 4 maps to 2, and every other mode maps to 3. The resulting
            // value goes unchanged to each InterpolateRegion call.
            switch (mode)
            {
                case 3:
                    colourEncoding = 1;
                    break;
                case 4:
                    colourEncoding = 2;
                    break;
                default:
                    colourEncoding = 3;
                    break;
            }

            // The region is the macroblock-aligned size, not Width and Height. Padded samples are
            // therefore included. Planes are addressed from offset 0, not from the prediction
            // offsets.
            mbRes.height = 16 * source.MbPerCol;
            mbRes.width = 16 * source.MbPerRow;
            // Each plane is checked in turn, and the first result other than OkResult returns
            // ErrorCode without processing the remaining planes.
            if (this.InterpolateRegion(source.PlaneY, 0, source.StepY, mbRes,
                    target.PlaneY, 0, target.StepY,
                    colourEncoding) != OkResult)
                return ErrorCode;

            // Cb and Cr share this half-size region, so it is set once for both.
            mbRes.height = 8 * source.MbPerCol;
            mbRes.width = 8 * source.MbPerRow;
            if (this.InterpolateRegion(source.PlaneCb, 0, source.StepCb, mbRes,
                    target.PlaneCb, 0, target.StepCb,
                    colourEncoding) != OkResult)
                return ErrorCode;

            if (this.InterpolateRegion(source.PlaneCr, 0, source.StepCr, mbRes,
                    target.PlaneCr, 0, target.StepCr,
                    colourEncoding) != OkResult)
                return ErrorCode;

            return SuccessCode;
        }
    }
}

/*
 * Reads a quantizer update from the bit stream, sets the picture quantizer and returns its
 * quantTable entry.
 */
namespace H263Codec
{
	//H263编解码器
	internal partial class H263Encoder : MotionCompensator
	{
		private int ReadDquant()
		{
			var a = VideoSeq.VideoPicture;
			int b = a.PicQuant;
			uint t = BitStream.PeekBits(6);
			//解析DQUANT值，2bit
			if (t < 32u)
			{
				a.PicQuant = (int)t;
				BitStream.SkipBits(6);
			}
			else
			{
				// With the top bit set, bit 4 picks the DquantTable row, indexed by the old
				// quantizer minus one.
				int sign = ((int)t >> 4) & 1;
				a.PicQuant = DquantTable[sign, b - 1];
				BitStream.SkipBits(2);
			}
			//返回实际的DQUANT（量化）值
			int quant = quantTable[a.PicQuant];
			return quant;
		}
	}
}

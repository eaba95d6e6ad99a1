/*
 * Extends the wave format with the AAC config word and fixes the format tag and an extra size of
 * two bytes. ToHexString appends the config word as four uppercase hex digits after the base
 * string.
 */
using System;
using EvtaFen.Config.ExtensionMethods;
using System.Globalization;
namespace EvtaFen.Audio.Config
{
    public class AACWaveFormat : WaveFormatExtensible
    {
        public UInt16 Config;
        public AACWaveFormat()
            : base()
        {
            this.FormatTag = 0x00FF;
            this.Size = 2;
            this.BitsPerSample = 0;
            this.BlockAlign = 0;
        }

        public override string ToHexString()
        {
            string result = string.Format("{0}{1}", base.ToHexString(),string.Format(CultureInfo.InvariantCulture,"{0:X4}",this.Config));
            return result;
        }
    }
}

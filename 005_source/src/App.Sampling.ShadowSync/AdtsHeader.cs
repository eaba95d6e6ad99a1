/*
 * Plain holder of integer fields named after ADTS header elements; it does no parsing or checking
 * of its own.
 */
namespace App.Sampling.ShadowSync
{
    internal sealed class AdtsHeader
    {
        public int ID;

        public int Layer;

        public int protection_absent;

        public int Profile;

        public int sampling_frequency_index;

        public int private_bit;

        public int channel_configuration;

        public int original_copy;

        public int Home;
    }
}

/*
 * Holds the brand strings for an MP4 file-type (ftyp) header, defaulting to major brand mp42 with
 * avc1 and mp42 listed as compatible.
 */
using System.Collections.Generic;

namespace EvtaFen.IO
{
    public class MP4WriterConfiguration
    {
        public string MajorBrand;
        public List<string> CompatibleBrands;

        public MP4WriterConfiguration()
        {
            MajorBrand = "mp42";
            List<string> l = new List<string>();
            l.Add("avc1");
            l.Add("mp42");
            CompatibleBrands = l;
        }
    }
}

/*
 * Builds a MediaCapability for one RTSP track from its SDP media description and stores it on the
 * track. ParseMedia reads ti.mediaAttribute, branches on the media type "audio" or "video", and
 * walks every payload format listed for it. Static payload types 0 and 8 map straight to G.711,
 * while other formats are resolved through their rtpmap attribute and, depending on the codec,
 * fmtp, imageattr or cliprect attributes. Each recognised format overwrites ti.MediaCapability, so
 * when several formats match, the last one listed wins.
 */
using System;
using EvtaFen.Protocols.Streaming.Sdp;
using EvtaFen.Video.H264;




namespace EvtaFen.Protocols.Streaming.Rtsp.Extensions

{
    public static class MediaParser
    {
        public static void ParseMedia(RtspTrackInfo ti)
        {
            SDPMedia sdpMedia=ti.mediaAttribute ;
            // The trackID attribute is looked up once per media section and copied into every
            // dynamic-format capability; it becomes null when the attribute is absent.
            SDPAttribute trackIDAtt = sdpMedia.FindAttribute("trackID");

            // audio formats
            if (sdpMedia.Media == "audio")
            {
                foreach (string f in  sdpMedia.MediaFormats)
                {
                    // Static payload types need no rtpmap, so only clock and codec are set here;
                    // PayloadType and TrackId stay at their defaults.
                    if (f == "0")
                    {
                        MediaCapability mc = new MediaCapability();
                        mc.ClockResolution = 8000;
                        mc.Codec = Codec.G711U;
                        ti.MediaCapability  = mc;
                       

                    }
                    else if (f == "8")
                    {
                        MediaCapability mc = new MediaCapability();
                        mc.ClockResolution = 8000;
                        mc.Codec = Codec.G711A;
                        ti.MediaCapability = mc; ;

                    }
                    else
                    {
                        // Formats without a matching rtpmap entry are skipped silently.
                        SDPAttribute rtpMapAtt = sdpMedia.FindRtpMap(f);
                        if(rtpMapAtt !=null  )
                        {
                            MediaCapability mc = new MediaCapability();
                            // int.Parse throws FormatException if the format token is not numeric.
                            mc.PayloadType = int.Parse(f);
                            mc.TrackId = trackIDAtt != null ? trackIDAtt.KeyValue.Value : null;
                            AttributeKeyValue kv = rtpMapAtt.KeyValueList[0];
                            // Upper-casing makes the later substring checks case-insensitive, so
                            // "mp4a-latm" also matches.
                            string encodingName = kv.Key.ToUpper();
                            if (encodingName.IndexOf("MP4A-LATM") != -1 )
                            {
                                mc.Channels = 1;
                                mc.Codec = Codec.AAC;
                                // The key is treated as name/clock[/channels]; for example
                                // "MP4A-LATM/48000/2" gives ClockResolution 48000 and Channels 2,
                                // while "MP4A-LATM/44100" keeps the default of one channel.
                                string[] s1 = encodingName.Split('/');
                                if (s1.Length >= 2)
                                {
                                    mc.ClockResolution = double.Parse(s1[1]);    // This is usually the sampling frequency
                                    if (s1.Length == 3)
                                        mc.Channels = int.Parse(s1[2]);        // Number of channels
                                }
                                // The fmtp attribute is found by name only, not matched against
                                // payload f.
                                SDPAttribute fmtpAtt = sdpMedia.FindAttribute("fmtp");
                                if (fmtpAtt != null)
                                {
                                    mc.fmtp = fmtpAtt;
                                    AttributeKeyValue kv_config = fmtpAtt.FindKeyValue("config");
                                    if (kv_config != null)
                                        mc.DecoderConfig = kv_config.Value;
                                }
                                ti.MediaCapability = mc;
                            }
                        } 
                    }
                }
            }

            // video formats
            if (sdpMedia.Media == "video")
            {
                foreach (string f in sdpMedia.MediaFormats)
                {
                    SDPAttribute rtpMapAtt = sdpMedia.FindRtpMap(f);
                    if (rtpMapAtt != null)
                    {
                        MediaCapability mc = new MediaCapability();
                        mc.PayloadType = int.Parse(f);
                        mc.TrackId = trackIDAtt != null ? trackIDAtt.KeyValue.Value : null;
                        AttributeKeyValue kv = rtpMapAtt.KeyValueList[0];
                        string encodingName = kv.Key.ToUpper();
                        // IndexOf is a substring test, so any encoding name containing "H264"
                        // matches.
                        if (encodingName.IndexOf("H264") != -1)
                        {
                            mc.Codec = Codec.H264;
                            // 90000 is only a default; a clock rate after the slash in the rtpmap
                            // name replaces it further down.
                            mc.ClockResolution = 90000;         // As per RFC3984
                            SDPAttribute fmtpAtt = sdpMedia.FindAttribute("fmtp");
                            if (fmtpAtt != null)
                            {
                                mc.fmtp = fmtpAtt;
                                AttributeKeyValue kv_config = fmtpAtt.FindKeyValue("sprop-parameter-sets");
                                if (kv_config != null)
                                {
                                    mc.DecoderConfig = kv_config.Value;
                                    // The raw sprop-parameter-sets value is handed to
                                    // H264ParameterSet, and its metrics are cached on the
                                    // capability next to it.
                                    mc.h264ParameterSet = new EvtaFen.Video.H264.H264ParameterSet(mc.DecoderConfig);
                                    mc.h264Metrics = mc.h264ParameterSet.GetMetrics();
                                }

                            }

                            // Everything after the first slash must be an integer: "H264/90000"
                            // yields 90000, but "H264/90000/1" makes int.Parse throw.
                            int fmIndex = encodingName.IndexOf("/");
                            if (fmIndex != -1)
                            {
                                mc.ClockResolution = int.Parse(encodingName.Substring(fmIndex + 1));
                            }
                            ti.MediaCapability = mc;
                        }
                       
                        // These codec checks are independent ifs rather than else-ifs, so a name
                        // matching two of them has its codec set by the later block on the same
                        // object.
                        if (encodingName.IndexOf("MP4V")!=-1)
                        {
                            mc.Codec = Codec.MPEG4;
                            // The clock rate is read only inside the fmtp branch, so without fmtp
                            // ClockResolution keeps MediaCapability's default.
                            SDPAttribute fmtpAtt = sdpMedia.FindAttribute("fmtp");
                            if (fmtpAtt != null)
                            {
                                AttributeKeyValue kv_config = fmtpAtt.FindKeyValue("config");
                                if ( kv_config!= null)
                                     mc.DecoderConfig = kv_config.Value;
                                int fmIndex = encodingName.IndexOf("/");
                                if (fmIndex != -1)
                                {
                                    mc.ClockResolution = int.Parse(encodingName.Substring(fmIndex + 1));
                                }

                            }
                            ti.MediaCapability = mc;
                        }
                        if (encodingName.IndexOf("H263") != -1)
                        {
                            mc.Codec = Codec.H263;
                            // The first key of imageattr is read as "width-height"; for example
                            // "176-144" gives Width 176 and Height 144.
                            SDPAttribute fmtpAtt = sdpMedia.FindAttribute("imageattr");
                            if (fmtpAtt != null  )
                            {
                                if(fmtpAtt.KeyValueList.Count > 0 )
                                {
                                    string widthHeightStr = fmtpAtt.KeyValueList [0].Key;
                                    int dashIndex = widthHeightStr.IndexOf('-');
                                    if (dashIndex != -1)
                                    {
                                        mc.Width = int.Parse(widthHeightStr.Substring(0, dashIndex));
                                        mc.Height = int.Parse(widthHeightStr.Substring(dashIndex + 1));
                                    }
                                }
                            }
                             // cliprect is read after imageattr, so when both are present its size
                             // overrides the imageattr values.
                             fmtpAtt = sdpMedia.FindAttribute("cliprect");
                             if (fmtpAtt != null  )
                            {
                                // Only a cliprect with IsProperty false is parsed, because its
                                // size comes from KeyValue.Value.
                                if (!fmtpAtt.IsProperty)
                                {
                                    string imageSize = fmtpAtt.KeyValue.Value;
                                    string[] sizes= imageSize.Split(',');
                                    
                                    // Exactly four comma-separated fields are required, with index
                                    // 3 as width and index 2 as height; for example "0,0,144,176"
                                    // gives Width 176 and Height 144.
                                    if (sizes.Length == 4)
                                    {
                                        mc.Width = int.Parse (sizes [3]);
                                        mc.Height = int.Parse(sizes[2]);

                                    }
                                }
                            }

                            int fmIndex = encodingName.IndexOf("/");
                            if (fmIndex != -1)
                            {
                                mc.ClockResolution = int.Parse(encodingName.Substring(fmIndex + 1));
                            }

                            // The capability is stored even when neither imageattr nor cliprect
                            // supplied a size.
                            ti.MediaCapability = mc;
                        }


                    }
                }
            }
       
        }

    }
}

/*
 * Reads samples from an MP4 track, and also builds and fills a new track for writing, with one
 * class serving both directions. In reading, the constructor that takes a parsed track box caches
 * its sample entry and sample tables, and FillTrackInfo turns the entry into a TrackInfo.
 * ReadNextPackage then combines the time-to-sample, sample-to-chunk, chunk-offset and sample-size
 * tables to pull each sample's bytes through the box reader, and SeekToTime moves the shared
 * CurrentSampleNumber cursor. In writing, the caller uses the version-and-flags constructor, calls
 * CreateTrackBox to build a track skeleton for the codec, passes each sample to WriteSample, and
 * finally calls WriteFrame. ParseSampleData, run from WriteSample, stores codec configuration from
 * the first samples into the built sample entry, so samples must arrive in stream order.
 */
using System;
using EvtaFen.IO.Containers;
using Bitstream = App.Compression.Motion;

namespace App.Sampling.CompositionOffsets
{
    ///<exclude/>
    internal sealed class Mp4TrackReader
    {
        /// <summary>
        /// Track box walked in read mode, or the one built by CreateTrackBox in write mode; later
        /// lookups such as the media header are made through it.
        /// </summary>
        private App.Boxes.TrakBox trackBox;
        /// <summary>
        /// These four sample tables are only located by the reading constructor; ReadNextPackage
        /// and SeekToTime depend on them, so both need read mode.
        /// </summary>
        private Headers.ChunkOffsetBox chunkOffsets;
        private Mp4.SampleTables.TimeToSampleBox timeToSample;
        private Mp4.Tables.SampleToChunkBox sampleToChunk;
        private App.Sampling.ShadowSync.SampleSizeBox sampleSizes;
        /// <summary>
        /// Codec sample entry: found in the track when reading, or created by a Build method when
        /// writing, where ParseSampleData later writes decoder configuration into its children.
        /// </summary>
        private App.Sampling.SampleSizes.SampleEntry sampleEntry;
        /// <summary>
        /// Created by CreateTrackBox; WriteSample adds parsed packages to it and WriteFrame flushes
        /// it.
        /// </summary>
        private TrackChunkWriter chunkWriter;
        /// <summary>
        /// Only created for H.264 tracks by BuildAvcTrackBox; ParseSampleData uses it to pull SPS,
        /// PPS and frame data out of each package.
        /// </summary>
        private NalUnits.NalParser nalParser;
        /// <summary>
        /// Only created for AAC tracks by BuildAacTrackBox.
        /// </summary>
        private App.Sampling.ShadowSync.AacFrameParser aacParser;

        /// <summary>
        /// Produced by FillTrackInfo when reading, supplied to CreateTrackBox when writing; its
        /// category and type pick every codec branch in this class.
        /// </summary>
        public EvtaFen.IO.Containers.TrackInfo trackInfo;
        /// <summary>
        /// Set to TRACK_STREAM_END by ReadNextPackage once the current sample's decode time is no
        /// longer before the track duration.
        /// </summary>
        public TrackStatus TrackStatus = TrackStatus.TRACK_OK;
        /// <summary>
        /// Zero-based cursor shared by both modes. ReadNextPackage returns the sample it names and
        /// advances it, SeekToTime repositions it, and WriteSample advances it after every
        /// submitted package, including ones that yield no sample.
        /// </summary>
        public ulong CurrentSampleNumber = 0;

        /// <summary>
        /// Source of sample bytes in read mode; never assigned by the version-and-flags
        /// constructor.
        /// </summary>
        private Containers.BoxReader reader;

        /// <summary>
        /// Written to the track header's TrackID and, cut to 16 bits, to the ES_ID of built
        /// elementary stream descriptors.
        /// </summary>
        public uint TrackNumber;

        /// <summary>
        /// Passed to every versioned box created while building a track.
        /// </summary>
        public byte BoxVersion = 0;

        /// <summary>
        /// Only the track header box receives these flags.
        /// </summary>
        public uint BoxFlags = 0;

        /// <summary>
        /// Write-mode constructor. It stores identifiers only, so tables, reader and trackInfo stay
        /// unset until CreateTrackBox runs.
        /// </summary>
        public Mp4TrackReader(
            uint trackNumber,
            byte boxVersion,
            uint boxFlags)
        {
            TrackNumber = trackNumber;
            BoxVersion = boxVersion;
            BoxFlags = boxFlags;
        }

        /// <exclude/>
        public Mp4TrackReader(App.Boxes.TrakBox trak, uint trackNumber, Containers.BoxReader boxReader)
        {
            // Read-mode constructor. It caches the sample entry and the four sample tables found
            // in trak, then fills trackInfo. A box that is not found stays null, and
            // FillTrackInfo's result is ignored.
            TrackNumber = trackNumber;
            reader = boxReader;
            trackBox = trak;
            sampleEntry = trak.FindDerivedBox<App.Sampling.SampleSizes.SampleEntry>();
            chunkOffsets = trak.FindBox<Headers.ChunkOffsetBox>();
            timeToSample = trak.FindBox<Mp4.SampleTables.TimeToSampleBox>();
            sampleToChunk = trak.FindBox<Mp4.Tables.SampleToChunkBox>();
            sampleSizes = trak.FindBox<App.Sampling.ShadowSync.SampleSizeBox>();

            FillTrackInfo();
        }

        /// <exclude/>
        public bool FillTrackInfo()
        {
            // Without a sample entry nothing is known about the codec, so trackInfo stays unset
            // and false is returned; every other case, unknown types included, returns true.
            if (sampleEntry == null)
                return false;

            trackInfo = new TrackInfo();
            trackInfo.TrackNumber = TrackNumber;

            // The track header supplies the duration for every known codec branch below.
            Mp4.MediaHeaders.TrackHeaderBox trackHeader = trackBox.FindBox<Mp4.MediaHeaders.TrackHeaderBox>();
            switch(sampleEntry.Type)
            {
                case Mp4.Types.BoxTypes.avc1:
                    trackInfo.TrackCategory = TrackCategories.VIDEO;
                    trackInfo.Video = new VideoTrack();
                    Mp4.Boxes.AvcSampleEntry avcEntry = sampleEntry as Mp4.Boxes.AvcSampleEntry;
                    trackInfo.TrackType = TrackTypes.H264;
                    trackInfo.Video.Bitrate = 0;
                    trackInfo.Video.Width = avcEntry.Width;
                    trackInfo.Video.Height = avcEntry.Height;
                    App.Sampling.ShadowSync.SampleSizeBox avcSizes = trackBox.FindBox<App.Sampling.ShadowSync.SampleSizeBox>();
                    // Frame rate is the count of sample-size entries divided by the duration in
                    // seconds; 250 entries over a 10 second track give 25.0.
                    trackInfo.Video.Framerate = System.Linq.Enumerable.LongCount(avcSizes.EntrySize) / trackHeader.Duration.TotalSeconds;
                    trackInfo.Video.Duration = trackHeader.Duration.TotalSeconds;
                    Mp4.Boxes.AvcConfigBox avcConfig = avcEntry.GetChild<Mp4.Boxes.AvcConfigBox>();
                    if (avcConfig != null)
                        trackInfo.Video.DecoderData = avcConfig.AVCConfig.Data;
                    break;

                case Mp4.Types.BoxTypes.mp3:
                    trackInfo.TrackCategory = TrackCategories.AUDIO;
                    trackInfo.Audio = new AudioTrack();
                    Mp4.Types.Mp3AudioEntry mp3Entry = sampleEntry as Mp4.Types.Mp3AudioEntry;
                    trackInfo.TrackType = TrackTypes.MP3;
                    trackInfo.Audio.Channels = mp3Entry.ChannelCount;
                    trackInfo.Audio.SampleFrequency = (int)mp3Entry.SampleRate;
                    trackInfo.Audio.BitsPerSample = mp3Entry.SampleSize;
                    trackInfo.Audio.Duration = trackHeader.Duration.TotalSeconds;
                    break;
                case Mp4.Types.BoxTypes.mp4a:
                    trackInfo.TrackCategory = TrackCategories.AUDIO;
                    trackInfo.Audio = new AudioTrack();
                    App.Sampling.SampleSizes.Mp4aSampleEntry aacEntry = sampleEntry as App.Sampling.SampleSizes.Mp4aSampleEntry;
                    trackInfo.TrackType = TrackTypes.AAC;
                    trackInfo.Audio.Channels = aacEntry.ChannelCount;
                    trackInfo.Audio.SampleFrequency = (int)aacEntry.SampleRate;
                    trackInfo.Audio.BitsPerSample = aacEntry.SampleSize;
                    trackInfo.Audio.Duration = trackHeader.Duration.TotalSeconds;
                    // Decoder specific info is reached through the esds child, its ES descriptor
                    // and the decoder config descriptor; only the final lookup is null-checked.
                    Bitstream.BufferedMessageFilter aacDecoderInfo = aacEntry.GetChild<Mp4.SampleTables.EsdsBox>().ES.GetDescriptor<Mp4.Tables.DecoderConfigDescriptor>().GetDescriptor<Bitstream.BufferedMessageFilter>();
                    if (aacDecoderInfo != null)
                    {
                        trackInfo.Audio.DecoderData = aacDecoderInfo.Buffer;
                        // The first two bytes are joined big-endian, and bits 6 to 3 give the
                        // channel configuration, which replaces the sample entry's channel count.
                        // For example, bytes 0x12 0x10 form 0x1210, which shifted right by 3 is
                        // 0x242 and masked to four bits is 2.
                        ushort firstByte, secondByte, configWord;
                        firstByte = trackInfo.Audio.DecoderData[0];
                        secondByte = trackInfo.Audio.DecoderData[1];
                        configWord = (ushort)((firstByte << 8) | secondByte);
                        int channelConfig = (configWord >> 3) & 0x0F;
                        trackInfo.Audio.Channels = channelConfig;
                    }
                    break;

                // h.263
                case Mp4.Types.BoxTypes.s263:
                    trackInfo.TrackCategory = TrackCategories.VIDEO;
                    trackInfo.Video = new VideoTrack();
                    Mp4.MediaHeaders.H263VisualEntry h263Entry = sampleEntry as Mp4.MediaHeaders.H263VisualEntry;
                    trackInfo.TrackType = TrackTypes.H263;
                    trackInfo.Video.Bitrate = 0;
                    trackInfo.Video.Width = h263Entry.Width;
                    trackInfo.Video.Height = h263Entry.Height;
                    App.Sampling.ShadowSync.SampleSizeBox h263Sizes = trackBox.FindBox<App.Sampling.ShadowSync.SampleSizeBox>();
                    trackInfo.Video.Framerate = System.Linq.Enumerable.LongCount(h263Sizes.EntrySize) / trackHeader.Duration.TotalSeconds;
                    trackInfo.Video.Duration = trackHeader.Duration.TotalSeconds;

                    break;

                // amr audio
                case Mp4.Types.BoxTypes.samr:
                    trackInfo.TrackCategory = TrackCategories.AUDIO;
                    trackInfo.Audio = new AudioTrack();
                    Codec.Dsp.AmrSampleEntry amrEntry = sampleEntry as Codec.Dsp.AmrSampleEntry;
                    trackInfo.TrackType = TrackTypes.AMR;
                    trackInfo.Audio.Channels = amrEntry.ChannelCount;
                    trackInfo.Audio.SampleFrequency = (int)amrEntry.SampleRate;
                    trackInfo.Audio.BitsPerSample = amrEntry.SampleSize;
                    trackInfo.Audio.Duration = trackHeader.Duration.TotalSeconds;
                    break;


                // amr-wb audio
                case Mp4.Types.BoxTypes.sawb:
                    trackInfo.TrackCategory = TrackCategories.AUDIO;
                    trackInfo.Audio = new AudioTrack();
                    Codec.Dsp.AmrSampleEntry amrWbEntry = sampleEntry as Codec.Dsp.AmrSampleEntry;
                    trackInfo.TrackType = TrackTypes.AMRWB;
                    trackInfo.Audio.Channels = amrWbEntry.ChannelCount;
                    trackInfo.Audio.SampleFrequency = (int)amrWbEntry.SampleRate;
                    trackInfo.Audio.BitsPerSample = amrWbEntry.SampleSize;
                    trackInfo.Audio.Duration = trackHeader.Duration.TotalSeconds;
                    break;
                case Mp4.Types.BoxTypes.sawp:
                    trackInfo.TrackCategory = TrackCategories.AUDIO;
                    trackInfo.Audio = new AudioTrack();
                    Codec.Dsp.SawpSampleEntry sawpEntry = sampleEntry as Codec.Dsp.SawpSampleEntry;
                    trackInfo.TrackType = TrackTypes.AMRWBE;
                    trackInfo.Audio.Channels = sawpEntry.ChannelCount;
                    trackInfo.Audio.SampleFrequency = (int)sawpEntry.SampleRate;
                    trackInfo.Audio.BitsPerSample = sawpEntry.SampleSize;
                    trackInfo.Audio.Duration = trackHeader.Duration.TotalSeconds;
                    break;

                // mpeg-4 video
                case Mp4.Types.BoxTypes.mp4v:
                    trackInfo.TrackCategory = TrackCategories.VIDEO;
                    trackInfo.Video = new VideoTrack();
                    Mp4.MediaHeaders.Mpeg4VisualEntry mpeg4Entry = sampleEntry as Mp4.MediaHeaders.Mpeg4VisualEntry;
                    trackInfo.TrackType = TrackTypes.MPEG4V;
                    trackInfo.Video.Bitrate = 0;
                    trackInfo.Video.Width = mpeg4Entry.Width;
                    trackInfo.Video.Height = mpeg4Entry.Height;
                    App.Sampling.ShadowSync.SampleSizeBox mpeg4Sizes = trackBox.FindBox<App.Sampling.ShadowSync.SampleSizeBox>();
                    trackInfo.Video.Framerate = System.Linq.Enumerable.LongCount(mpeg4Sizes.EntrySize) / trackHeader.Duration.TotalSeconds;
                    trackInfo.Video.Duration = trackHeader.Duration.TotalSeconds;
                    // MPEG-4 video decoder data comes through the same esds descriptor chain as
                    // AAC's, but no fields are decoded from it.
                    Bitstream.BufferedMessageFilter mpeg4DecoderInfo = mpeg4Entry.GetChild<Mp4.SampleTables.EsdsBox>().ES.GetDescriptor<Mp4.Tables.DecoderConfigDescriptor>().GetDescriptor<Bitstream.BufferedMessageFilter>();
                    if (mpeg4DecoderInfo != null)
                        trackInfo.Video.DecoderData = mpeg4DecoderInfo.Buffer;
                    break;

                // Configuration boxes and other entry types get an unknown category with neither
                // Video nor Audio filled, and the method still returns true.
                case Mp4.Types.BoxTypes.avcC:
                case Mp4.Types.BoxTypes.btrt:
                case Mp4.Types.BoxTypes.esds:
                case Mp4.Types.BoxTypes.mp4s:
                case Mp4.Types.BoxTypes.d263:
                case Mp4.Types.BoxTypes.damr:
                default:
                    trackInfo.TrackCategory = TrackCategories.CATEGORY_UNKNOWN;
                    break;
            }
            return true;
        }

        /// <exclude/>
        public MediaPackage ReadNextPackage()
        {
            // When the current sample is not before the duration, the cursor is left unchanged, so
            // every later call also returns null.
            if (!timeToSample.IsBeforeDuration(timeToSample.FindSample(CurrentSampleNumber).Dts))
            {
                TrackStatus = TrackStatus.TRACK_STREAM_END;
                return null;
            }

            // Post-increment: this call reads the sample the cursor pointed at, and the next call
            // reads the one after it.
            ulong sampleNumber = CurrentSampleNumber++;
            Mp4.Boxes.MediaHeaderBox mediaHeader = trackBox.FindBox<Mp4.Boxes.MediaHeaderBox>();

            Mp4.SampleTables.SampleInfo sample = timeToSample.FindSample(sampleNumber);
            Mp4.Tables.SampleToChunkEntry chunkEntry = sampleToChunk.GetChunkEntry(sampleNumber);
            // The file position is the chunk's offset plus the sample's offset inside that chunk,
            // which the size table computes from the sample number and the chunk entry's
            // SampleOffset.
            uint chunkOffset = chunkOffsets.GetChunkOffset((uint)chunkEntry.Chunk);
            uint sampleOffset = sampleSizes.GetSampleOffset(sampleNumber, chunkEntry.SampleOffset);
            uint sampleSize = sampleSizes.GetSampleSize(sampleNumber);

            // Times convert media timescale ticks to seconds. With a timescale of 1000, a Dts of
            // 3000 and a Duration of 1000 give a start of 3.0 and an end of 4.0.
            return new MediaPackage()
                   {
                       Buffer = reader.ReadAt((long)chunkOffset + sampleOffset, sampleSize),
                       DataLength = (int)sampleSize,
                       startTime = (double)sample.Dts / mediaHeader.TimeScale,
                       endTime = (double)(sample.Dts + sample.Duration) / mediaHeader.TimeScale
                   };
        }

        /// <summary>
        /// Builds the codec-independent skeleton: track header, media box, media header, handler, a
        /// video or sound media header, one data reference and a sample table holding an empty
        /// sample description that each Build method fills. With withSampleTables it also adds
        /// empty timing, chunk, size and offset tables.
        /// </summary>
        private App.Boxes.TrakBox BuildTrackBox(bool withSampleTables)
        {
            App.Boxes.TrakBox trak = new App.Boxes.TrakBox();
            Mp4.MediaHeaders.TrackHeaderBox trackHeader = new Mp4.MediaHeaders.TrackHeaderBox(BoxVersion, BoxFlags);
            trackHeader.TrackID = TrackNumber;
            trackHeader.Duration = TimeSpan.FromSeconds(0);
            // Width and height go into the track header only for video, and video volume is set to
            // zero.
            if (trackInfo.TrackCategory == TrackCategories.VIDEO)
            {
                trackHeader.Width = trackInfo.Video.Width;
                trackHeader.Height = trackInfo.Video.Height;
                trackHeader.Volume = 0;
            }
            trak.AddChild(trackHeader);

            Mp4Boxes.MdiaBox media = new Mp4Boxes.MdiaBox();
            trak.AddChild(media);

            Mp4.Boxes.MediaHeaderBox mediaHeader = new Mp4.Boxes.MediaHeaderBox(BoxVersion);
            if (trackInfo.TrackCategory == TrackCategories.VIDEO)
            {
                // Timescale follows the frame rate. A whole rate is used directly (25.0 gives 25),
                // a fractional one is multiplied by 100 and truncated (12.5 gives 1250), and a
                // zero rate falls back to 90000.
                if (trackInfo.Video.Framerate != 0)
                {
                    uint roundedRate = (uint)(trackInfo.Video.Framerate);
                    if (roundedRate != trackInfo.Video.Framerate)
                        mediaHeader.TimeScale = (uint)(trackInfo.Video.Framerate * 100.0);
                    else
                        mediaHeader.TimeScale = roundedRate;
                }
                else
                    mediaHeader.TimeScale = 90000;
            }
            else if (trackInfo.TrackCategory == TrackCategories.AUDIO)
            {
                // Audio timescale equals the sample frequency, so 44100 Hz gives one tick per
                // audio sample.
                mediaHeader.TimeScale = (uint)trackInfo.Audio.SampleFrequency;
            }
            media.AddChild(mediaHeader);

            Containers.HandlerBox handler = new Containers.HandlerBox(BoxVersion);
            // Handler type is only set for video or audio; any other category keeps the handler's
            // default.
            if (trackInfo.TrackCategory == TrackCategories.VIDEO)
                handler.HandlerType = Mp4.Types.HandlerKind.Video;
            if (trackInfo.TrackCategory == TrackCategories.AUDIO)
                handler.HandlerType = Mp4.Types.HandlerKind.Sound;
            media.AddChild(handler);

            // The box held in mediaInfo is the container for the media-specific header, the data
            // information and the sample table.
            Mp4.Tables.SyncSampleBox mediaInfo = new Mp4.Tables.SyncSampleBox();
            media.AddChild(mediaInfo);

            if (trackInfo.TrackCategory == TrackCategories.VIDEO)
            {
                Containers.VideoMediaHeaderBox videoHeader = new Containers.VideoMediaHeaderBox(BoxVersion, 1);
                mediaInfo.AddChild(videoHeader);
            }
            if (trackInfo.TrackCategory == TrackCategories.AUDIO)
            {
                Mp4.MediaHeaders.SoundMediaHeaderBox soundHeader = new Mp4.MediaHeaders.SoundMediaHeaderBox(BoxVersion);
                mediaInfo.AddChild(soundHeader);
            }

            App.Sampling.SampleSizes.DataInformationBox dataInfo = new App.Sampling.SampleSizes.DataInformationBox();
            mediaInfo.AddChild(dataInfo);
            App.Metadata.Names.DataReferenceBox dataReference = new App.Metadata.Names.DataReferenceBox(BoxVersion);
            // A single data reference entry is added; most Build methods point their sample entry
            // at it with DataReferenceIndex 1.
            dataReference.AddEntry(true, App.Metadata.Names.TextDecoder.DecodeText(289419373));
            dataInfo.AddChild(dataReference);

            NalUnits.SampleTableBox sampleTable = new NalUnits.SampleTableBox();
            mediaInfo.AddChild(sampleTable);
            Codec.Dsp.SampleDescriptionBox descriptions = new Codec.Dsp.SampleDescriptionBox();
            sampleTable.AddChild(descriptions);

            // Every Build method passes true, so built tracks always include these four tables.
            if (withSampleTables)
            {
                Mp4.SampleTables.TimeToSampleBox times = new Mp4.SampleTables.TimeToSampleBox(BoxVersion);
                sampleTable.AddChild(times);
                Mp4.Tables.SampleToChunkBox chunks = new Mp4.Tables.SampleToChunkBox(BoxVersion);
                sampleTable.AddChild(chunks);
                App.Sampling.ShadowSync.SampleSizeBox sizes = new App.Sampling.ShadowSync.SampleSizeBox(BoxVersion);
                sampleTable.AddChild(sizes);
                Headers.ChunkOffsetBox offsets = new Headers.ChunkOffsetBox(BoxVersion);
                sampleTable.AddChild(offsets);
            }

            return trak;
        }

        /// <summary>
        /// Builds an MPEG-4 visual track: an entry sized from trackInfo, and an esds whose decoder
        /// config carries the bitrate plus an empty decoder info descriptor that ParseSampleData
        /// fills from the first sample.
        /// </summary>
        private App.Boxes.TrakBox BuildMpeg4VisualTrackBox()
        {
            App.Boxes.TrakBox trak = this.BuildTrackBox(true);
            Codec.Dsp.SampleDescriptionBox descriptions = trak.FindBox<Codec.Dsp.SampleDescriptionBox>();

            Mp4.MediaHeaders.Mpeg4VisualEntry visualEntry = new Mp4.MediaHeaders.Mpeg4VisualEntry();
            visualEntry.Width = (ushort)trackInfo.Video.Width;
            visualEntry.Height = (ushort)trackInfo.Video.Height;

            visualEntry.DataReferenceIndex = 1;
            // Keeping the new entry in sampleEntry is what lets ParseSampleData find its esds
            // later.
            sampleEntry = visualEntry;
            descriptions.AddChild(visualEntry);

            Mp4.SampleTables.EsdsBox esds = new Mp4.SampleTables.EsdsBox(BoxVersion);
            esds.ES = new Mp4.Boxes.EsDescriptor();
            // ES_ID keeps only the low 16 bits of the track number.
            esds.ES.ES_ID = (ushort)TrackNumber;
            visualEntry.AddChild(esds);

            Mp4.Tables.DecoderConfigDescriptor decoderConfig = new Mp4.Tables.DecoderConfigDescriptor();
            decoderConfig.ObjectTypeIndication = Mp4.Types.ObjectTypeIndication.Visual_14996_2;
            decoderConfig.StreamType = Mp4.Types.StreamTypeCode.VisualStream;
            decoderConfig.MaxBitrate = (uint)trackInfo.Video.Bitrate;
            decoderConfig.AvgBitrate = (uint)trackInfo.Video.Bitrate;
            decoderConfig.BufferSizeDB = 0;
            esds.ES.AddDescriptor(decoderConfig);

            App.Boxes.SlConfigDescriptor slConfig = new App.Boxes.SlConfigDescriptor();
            slConfig.Predefined = 2;
            esds.ES.AddDescriptor(slConfig);

            // Empty here; it stays empty unless the first sample contains a VOP or GOV start code.
            Bitstream.BufferedMessageFilter decoderInfo = new Bitstream.BufferedMessageFilter();
            decoderConfig.AddDescriptor(decoderInfo);

            return trak;
        }

        /// <summary>
        /// Builds an H.264 track whose avcC data starts as trackInfo's decoder data; SPS and PPS
        /// found later are appended by ParseSampleData through nalParser.
        /// </summary>
        private App.Boxes.TrakBox BuildAvcTrackBox()
        {
            App.Boxes.TrakBox trak = this.BuildTrackBox(true);
            Codec.Dsp.SampleDescriptionBox descriptions = trak.FindBox<Codec.Dsp.SampleDescriptionBox>();

            Mp4.Boxes.AvcSampleEntry avcEntry = new Mp4.Boxes.AvcSampleEntry(Mp4.Types.BoxTypes.avc1);
            avcEntry.Width = (ushort)trackInfo.Video.Width;
            avcEntry.Height = (ushort)trackInfo.Video.Height;

            sampleEntry = avcEntry;
            descriptions.AddChild(avcEntry);

            Mp4.Boxes.AvcConfigBox avcConfig = new Mp4.Boxes.AvcConfigBox();
            avcConfig.AVCConfig.Data = trackInfo.Video.DecoderData;
            avcEntry.AddChild(avcConfig);

            nalParser = new NalUnits.NalParser();

            return trak;
        }

        /// <summary>
        /// Builds an AAC track from trackInfo's channels, rate and sample size; these values and
        /// the decoder info are overwritten once the parser reports decoder specific info.
        /// </summary>
        private App.Boxes.TrakBox BuildAacTrackBox()
        {
            App.Boxes.TrakBox trak = this.BuildTrackBox(true);
            Codec.Dsp.SampleDescriptionBox descriptions = trak.FindBox<Codec.Dsp.SampleDescriptionBox>();

            App.Sampling.SampleSizes.Mp4aSampleEntry audioEntry = new App.Sampling.SampleSizes.Mp4aSampleEntry();
            audioEntry.ChannelCount = (ushort)trackInfo.Audio.Channels;
            audioEntry.SampleRate = (uint)trackInfo.Audio.SampleFrequency;
            audioEntry.SampleSize = (ushort)trackInfo.Audio.BitsPerSample;

            audioEntry.DataReferenceIndex = 1;
            sampleEntry = audioEntry;
            descriptions.AddChild(audioEntry);

            // The parser lives with the track because ParseSampleData uses it on every AAC
            // package.
            aacParser = new App.Sampling.ShadowSync.AacFrameParser();

            Mp4.SampleTables.EsdsBox esds = new Mp4.SampleTables.EsdsBox(BoxVersion);
            esds.ES = new Mp4.Boxes.EsDescriptor();
            esds.ES.ES_ID = (ushort)TrackNumber;
            audioEntry.AddChild(esds);

            Mp4.Tables.DecoderConfigDescriptor decoderConfig = new Mp4.Tables.DecoderConfigDescriptor();
            decoderConfig.ObjectTypeIndication = Mp4.Types.ObjectTypeIndication.Audio_14996_3;
            decoderConfig.StreamType = Mp4.Types.StreamTypeCode.AudioStream;
            decoderConfig.MaxBitrate = (uint)trackInfo.Audio.Bitrate;
            decoderConfig.AvgBitrate = (uint)trackInfo.Audio.Bitrate;
            decoderConfig.BufferSizeDB = 6144;
            esds.ES.AddDescriptor(decoderConfig);
            App.Boxes.SlConfigDescriptor slConfig = new App.Boxes.SlConfigDescriptor();
            slConfig.Predefined = 2;
            esds.ES.AddDescriptor(slConfig);

            Bitstream.BufferedMessageFilter decoderInfo = new Bitstream.BufferedMessageFilter();
            decoderConfig.AddDescriptor(decoderInfo);
            return trak;
        }

        /// <exclude/>
        public App.Boxes.TrakBox BuildH263TrackBox()
        {
            // Builds an H.263 track with a default configuration child; ParseSampleData passes
            // H.263 samples through unchanged, so no codec data is added later.
            App.Boxes.TrakBox trak = this.BuildTrackBox(true);
            Codec.Dsp.SampleDescriptionBox descriptions = trak.FindBox<Codec.Dsp.SampleDescriptionBox>();

            Mp4.MediaHeaders.H263VisualEntry h263Entry = new Mp4.MediaHeaders.H263VisualEntry();
            h263Entry.Width = (ushort)trackInfo.Video.Width;
            h263Entry.Height = (ushort)trackInfo.Video.Height;

            h263Entry.DataReferenceIndex = 1;
            sampleEntry = h263Entry;
            descriptions.AddChild(h263Entry);

            Mp4.MediaHeaders.H263Config h263Config = new Mp4.MediaHeaders.H263Config();
            sampleEntry.AddChild(h263Config);
            return trak;
        }

        /// <exclude/>
        public App.Boxes.TrakBox BuildAmrTrackBox()
        {
            // Builds an AMR track whose entry keeps the box type set by its constructor.
            App.Boxes.TrakBox trak = this.BuildTrackBox(true);
            Codec.Dsp.SampleDescriptionBox descriptions = trak.FindBox<Codec.Dsp.SampleDescriptionBox>();

            Codec.Dsp.AmrSampleEntry amrEntry = new Codec.Dsp.AmrSampleEntry();
            amrEntry.ChannelCount = (ushort)trackInfo.Audio.Channels;
            amrEntry.SampleRate = (uint)trackInfo.Audio.SampleFrequency;
            amrEntry.SampleSize = (ushort)trackInfo.Audio.BitsPerSample;

            amrEntry.DataReferenceIndex = 1;
            sampleEntry = amrEntry;
            descriptions.AddChild(amrEntry);

            App.Sampling.SyncSamples.AmrDecoderConfigBox amrConfig = new App.Sampling.SyncSamples.AmrDecoderConfigBox();
            sampleEntry.AddChild(amrConfig);
            return trak;
        }

        /// <exclude/>
        public App.Boxes.TrakBox BuildAmrWbTrackBox()
        {
            App.Boxes.TrakBox trak = this.BuildTrackBox(true);
            Codec.Dsp.SampleDescriptionBox descriptions = trak.FindBox<Codec.Dsp.SampleDescriptionBox>();

            Codec.Dsp.AmrSampleEntry amrWbEntry = new Codec.Dsp.AmrSampleEntry();
            // The same entry class as narrow-band AMR is retyped to sawb, which FillTrackInfo maps
            // back to AMRWB when reading.
            amrWbEntry.Type = Mp4.Types.BoxTypes.sawb;
            amrWbEntry.ChannelCount = (ushort)trackInfo.Audio.Channels;
            amrWbEntry.SampleRate = (uint)trackInfo.Audio.SampleFrequency;
            amrWbEntry.SampleSize = (ushort)trackInfo.Audio.BitsPerSample;

            amrWbEntry.DataReferenceIndex = 1;
            sampleEntry = amrWbEntry;
            descriptions.AddChild(amrWbEntry);

            App.Sampling.SyncSamples.AmrDecoderConfigBox amrConfig = new App.Sampling.SyncSamples.AmrDecoderConfigBox();
            sampleEntry.AddChild(amrConfig);
            return trak;
        }

        /// <exclude/>
        public App.Boxes.TrakBox CreateTrackBox(EvtaFen.IO.Containers.TrackInfo info)
        {
            // trackInfo is stored first because every builder reads it. Combinations not listed
            // below, AMRWBE among them, leave trak null. The chunk writer is then created from the
            // result with fixed arguments 1 and 1.
            trackInfo = info;
            App.Boxes.TrakBox trak = null;
            if (info.TrackCategory == TrackCategories.VIDEO)
            {
                switch (info.TrackType)
                {
                case TrackTypes.H264:
                    trak = BuildAvcTrackBox();
                    break;
                case TrackTypes.MPEG4V:
                    trak = BuildMpeg4VisualTrackBox();
                    break;
                case TrackTypes.H263:
                    trak = BuildH263TrackBox();
                    break;
                default:
                    break;
                }
            }
            else if (info.TrackCategory == TrackCategories.AUDIO)
            {
                switch (info.TrackType)
                {
                case TrackTypes.AAC:
                    trak = BuildAacTrackBox();
                    break;
                case TrackTypes.AMR:
                    trak = BuildAmrTrackBox();
                    break;
                case TrackTypes.AMRWB:
                    trak = BuildAmrWbTrackBox();
                    break;
                default:
                    break;
                }
            }
            trackBox = trak;
            chunkWriter = new TrackChunkWriter(trak, 1, 1);
            return trackBox;
        }

        /// <summary>
        /// ParseSampleData runs before the increment, so it sees how many packages were submitted
        /// earlier. A null result, such as an AAC configuration-only package, is still counted but
        /// not written, and false is returned.
        /// </summary>
        public bool WriteSample(Containers.BoxWriter writer, EvtaFen.IO.Containers.MediaPackage package)
        {
            package = this.ParseSampleData(package);
            CurrentSampleNumber++;
            if (package != null)
            {
                chunkWriter.Add(writer, package);
                return true;
            }
            return false;
        }

        /// <exclude/>
        public EvtaFen.IO.Containers.MediaPackage ParseSampleData(EvtaFen.IO.Containers.MediaPackage package)
        {
            // Turns a submitted package into the sample to store, capturing codec configuration
            // along the way; a null return means nothing is to be written.
            if (trackInfo.TrackCategory == TrackCategories.VIDEO)
            {
                // Only the first MPEG-4 visual package is scanned, looking for a 00 00 01 start
                // code followed by a VOP or GOV byte. The loop stops three bytes short of the end
                // so position + 3 stays inside the data, and a match at position 30 copies bytes 0
                // to 29 as decoder info.
                if (trackInfo.TrackType == TrackTypes.MPEG4V && CurrentSampleNumber == 0)
                {
                    int headerLength = -1;
                    for (int position = 0; position < package.DataLength - 3; position++)
                    {
                        if (package.Buffer[position] == 0
                            && package.Buffer[position + 1] == 0
                            && package.Buffer[position + 2] == 1
                            && (package.Buffer[position + 3] == 182 // VOP
                                || package.Buffer[position + 3] == 179)) // GOV
                        {
                            headerLength = position;
                            break;
                        }
                    }
                    if (headerLength != -1)
                    {
                        Bitstream.BufferedMessageFilter decoderInfo = sampleEntry.GetChild<Mp4.SampleTables.EsdsBox>().ES.GetDescriptor<Mp4.Tables.DecoderConfigDescriptor>().GetDescriptor<Bitstream.BufferedMessageFilter>();
                        decoderInfo.Buffer = new byte[headerLength];
                        Array.Copy(package.Buffer, 0, decoderInfo.Buffer, 0, headerLength);
                    }
                    // The first package is returned whole, header bytes included, whether or not a
                    // start code was found.
                    return package;
                }

                if (trackInfo.TrackType == TrackTypes.H264)
                {
                    // Each SPS or PPS the parser reports is appended to the sample entry's avcC
                    // lists; when the parser yields no frame data, the original package is kept.
                    Mp4.SampleTables.AvcFrame frame = nalParser.ParseNalUnits(package);
                    if (frame.sps != null)
                    {
                        Mp4.Boxes.AvcConfigBox avcConfig = sampleEntry.GetChild<Mp4.Boxes.AvcConfigBox>();
                        avcConfig.AVCConfig.SequenceParameterSets.Add(frame.sps);
                    }
                    if (frame.pps != null)
                    {
                        Mp4.Boxes.AvcConfigBox avcConfig = sampleEntry.GetChild<Mp4.Boxes.AvcConfigBox>();
                        avcConfig.AVCConfig.PictureParameterSets.Add(frame.pps);
                    }
                    if (frame.frameData != null)
                        return frame.frameData;
                }
                return package;
            }
            else if (trackInfo.TrackCategory == TrackCategories.AUDIO)
            {
                if (trackInfo.TrackType == TrackTypes.AAC)
                {
                    // The flag tells the parser whether this is the first package submitted to the
                    // track.
                    App.Sampling.ShadowSync.AudioTrackInfo audioInfo = aacParser.ParseFrame(package, (CurrentSampleNumber == 0));
                    // Frame data wins: a package that yields it is returned even if decoder
                    // specific info was also found, and that info is then not stored.
                    if (audioInfo.frameData != null)
                        return audioInfo.frameData;

                    // Decoder specific info on its own rewrites the esds decoder info and the
                    // entry's channels and rate, fixes the sample size at 16 bits, and returns
                    // null so WriteSample writes nothing.
                    if (audioInfo.DecSpec != null)
                    {
                        Bitstream.BufferedMessageFilter decoderInfo = sampleEntry.GetChild<Mp4.SampleTables.EsdsBox>().ES.GetDescriptor<Mp4.Tables.DecoderConfigDescriptor>().GetDescriptor<Bitstream.BufferedMessageFilter>();
                        decoderInfo.Buffer = audioInfo.DecSpec;

                        App.Sampling.SampleSizes.Mp4aSampleEntry audioEntry = sampleEntry as App.Sampling.SampleSizes.Mp4aSampleEntry;
                        audioEntry.ChannelCount = (ushort)audioInfo.ChannelConfig;
                        audioEntry.SampleRate = (uint)audioInfo.SampleFrequency;
                        audioEntry.SampleSize = 16;
                        return null;
                    }
                }
            }
            // Reached for audio other than AAC, for AAC packages that yield neither output, and
            // for unknown categories; all pass through unchanged.
            return package;
        }

        /// <exclude/>
        public void WriteFrame(Containers.BoxWriter writer)
        {
            // Needs the chunk writer made by CreateTrackBox; WriteSample adds packages to it, and
            // this call flushes it through writer.
            chunkWriter.Flush(writer);
        }

        /// <exclude/>
        public void SeekToTime(double seconds)
        {
            // Seconds become media ticks through the media header's timescale, with truncation. At
            // 1000 ticks per second, 2.5 s is 2500, which the time-to-sample table maps to the
            // sample number ReadNextPackage reads next.
            Mp4.Boxes.MediaHeaderBox mediaHeader = trackBox.FindBox<Mp4.Boxes.MediaHeaderBox>();
            ulong time = (ulong)(seconds * mediaHeader.TimeScale);
            CurrentSampleNumber = timeToSample.GetSampleNumberAtTime(time);

            timeToSample.FindSample(CurrentSampleNumber);
        }

        /// <exclude/>
        public TimeSpan GetDuration()
        {
            // In read mode this is the file's track header duration; for a built track it is the
            // header from BuildTrackBox, whose duration starts at zero.
            return trackBox.GetChild<Mp4.MediaHeaders.TrackHeaderBox>().Duration;
        }
    }

}

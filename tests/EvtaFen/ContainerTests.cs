/*
 * Round-trips media through container code. H.264 and AAC samples are written into MP4 track boxes
 * and read back with their timing, and single boxes are compared with expected byte layouts. An
 * FLV header and tags are parsed from a hand-assembled buffer, and an AAC decoder configuration is
 * read and used to split a payload into access units. Mp4TrackReader serves both sides: built from
 * a track number it creates a TrakBox and writes samples through a BoxWriter, and built from that
 * box plus a BoxReader on the same stream it returns packets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Boxes;
using App.Metadata.Names;
using App.Sampling.CompositionOffsets;
using Containers;
using EvtaFen.Audio.Config;
using EvtaFen.IO.Containers;
using EvtaFen.IO.Containers.FLV;
using Mp4.Boxes;
using Mp4.SampleTables;
using Xunit;

namespace Tests.EvtaFen
{
    public class ContainerTests
    {
        /// <summary>
        /// Spaces in hex literals only group fields for reading and are removed before parsing.
        /// </summary>
        static byte[] Bytes(string hex)
        {
            return Convert.FromHexString(hex.Replace(" ", ""));
        }

        static string H(string spaced)
        {
            return spaced.Replace(" ", "");
        }

        /// <summary>
        /// Expects the writer to wrap a MemoryStream and returns its whole content as uppercase
        /// hex, the form every expected string uses.
        /// </summary>
        static string Hex(Containers.BoxWriter writer)
        {
            return Convert.ToHexString(((MemoryStream)writer.stream).ToArray());
        }

        /// <summary>
        /// Wraps the whole array as one package covering start to end seconds.
        /// </summary>
        static MediaPackage Package(byte[] data, double start, double end)
        {
            return new MediaPackage { Buffer = data, DataLength = data.Length, startTime = start, endTime = end };
        }

        // ADTS header (MPEG-4, no CRC) for AAC LC, 44100 Hz, 2 channels, then the payload
        static byte[] Adts(params byte[] payload)
        {
            // The 13-bit frame length counts the 7 header bytes plus the payload and is spread
            // over three header bytes. A one-byte payload gives 8, stored as 0x80 | 0, then 8 >> 3
            // = 1, then (8 & 7) << 5 | 0x1F = 0x1F.
            int length = 7 + payload.Length;
            byte[] header = { 0xFF, 0xF1, 0x50, (byte)(0x80 | (length >> 11)), (byte)(length >> 3), (byte)(((length & 7) << 5) | 0x1F), 0xFC };
            return header.Concat(payload).ToArray();
        }

        [Fact]
        public void H264TrackWrittenFromAnnexBFramesReadsBackItsSamples()
        {
            TrackInfo info = new TrackInfo { TrackNumber = 1, TrackCategory = TrackCategories.VIDEO, TrackType = TrackTypes.H264,
                Video = new VideoTrack { Width = 320, Height = 240, Framerate = 25 } };
            // Built from a track number only, the reader acts as the writer; CreateTrackBox yields
            // the TrakBox that gets filled as samples are written.
            Mp4TrackReader writerTrack = new Mp4TrackReader(1, 0, 0);
            TrakBox trak = writerTrack.CreateTrackBox(info);
            MemoryStream file = new MemoryStream();
            Containers.BoxWriter mdat = new Containers.BoxWriter(file);
            byte[][] frames =
            {
                Bytes("000001 6742001E 000001 68CE 000001 658884 21A0"),
                Bytes("000001 419A0203"),
                Bytes("000001 419A040506"),
            };
            // Frame i spans times[i] to times[i + 1], so the track totals 0.16 s, the value
            // GetDuration must return.
            double[] times = { 0, 0.04, 0.08, 0.16 };   // the last frame lasts twice as long
            for (int i = 0; i < frames.Length; i++)
                Assert.True(writerTrack.WriteSample(mdat, Package(frames[i], times[i], times[i + 1])));
            // WriteFrame follows the last sample, before the track box is inspected or read back.
            writerTrack.WriteFrame(mdat);

            // SPS and PPS went into avcC
            Assert.Equal(H("00000019 61766343 01 42 E0 1E FF E1 0004 6742001E 01 0002 68CE"), Hex(trak.FindBox<AvcConfigBox>().Write(null)));

            // Reading uses the same MemoryStream that the mdat writer filled.
            Mp4TrackReader reader = new Mp4TrackReader(trak, 1, new BoxReader(file));
            Assert.Equal(TrackCategories.VIDEO, reader.trackInfo.TrackCategory);
            Assert.Equal(TrackTypes.H264, reader.trackInfo.TrackType);
            Assert.Equal(320, reader.trackInfo.Video.Width);
            // The frame rate is recomputed from the samples rather than kept from the 25 passed
            // in: 3 frames over 0.16 s gives 18.75.
            Assert.Equal(3 / 0.16, reader.trackInfo.Video.Framerate, 6);
            Assert.Equal(TimeSpan.FromSeconds(0.16), reader.GetDuration());

            // Each expected sample is the frame's final NAL unit without its start code, behind a
            // four-byte length: 658884 21A0 is 5 bytes, hence 00000005. The first frame's
            // parameter sets are absent from its sample because they went into avcC.
            string[] samples = { "0000000565888421A0", "00000004419A0203", "00000005419A040506" };
            for (int i = 0; i < samples.Length; i++)
            {
                MediaPackage sample = reader.ReadNextPackage();
                Assert.Equal(samples[i].Replace(" ", ""), Convert.ToHexString(sample.Buffer, 0, sample.DataLength));
                Assert.Equal(times[i], sample.startTime, 6);
                Assert.Equal(times[i + 1], sample.endTime, 6);
            }
            // After the third sample the reader returns null and reports the end of the stream.
            Assert.Null(reader.ReadNextPackage());
            Assert.Equal(TrackStatus.TRACK_STREAM_END, reader.TrackStatus);

            // Seeking to 0.08 s lands on the third sample, which starts exactly there; its Buffer
            // holds only that sample.
            reader.SeekToTime(0.08);
            Assert.Equal("00000005419A040506", Convert.ToHexString(reader.ReadNextPackage().Buffer));
        }

        [Fact]
        public void H264ParameterSetsAtTheEndOfAFrameGoIntoAvcCWhole()
        {
            TrackInfo info = new TrackInfo { TrackNumber = 1, TrackCategory = TrackCategories.VIDEO, TrackType = TrackTypes.H264,
                Video = new VideoTrack { Width = 320, Height = 240, Framerate = 25 } };
            Mp4TrackReader writerTrack = new Mp4TrackReader(1, 0, 0);
            TrakBox trak = writerTrack.CreateTrackBox(info);
            Containers.BoxWriter mdat = new Containers.BoxWriter(new MemoryStream());
            // The parameter sets arrive alone in the first package and the slice in the second,
            // yet avcC must still hold both in full.
            writerTrack.WriteSample(mdat, Package(Bytes("000001 6742001E 000001 68CE"), 0, 0.04));
            Assert.True(writerTrack.WriteSample(mdat, Package(Bytes("000001 658884 21A0"), 0.04, 0.08)));

            Assert.Equal(H("00000019 61766343 01 42 E0 1E FF E1 0004 6742001E 01 0002 68CE"), Hex(trak.FindBox<AvcConfigBox>().Write(null)));
        }

        [Fact]
        public void AacTrackFedAdtsFramesTakesItsConfigFromTheFirstAndReadsBackTheRest()
        {
            TrackInfo info = new TrackInfo { TrackNumber = 2, TrackCategory = TrackCategories.AUDIO, TrackType = TrackTypes.AAC,
                Audio = new AudioTrack { Channels = 2, SampleFrequency = 44100, BitsPerSample = 16 } };
            Mp4TrackReader writerTrack = new Mp4TrackReader(2, 0, 0);
            TrakBox trak = writerTrack.CreateTrackBox(info);
            MemoryStream file = new MemoryStream();
            Containers.BoxWriter mdat = new Containers.BoxWriter(file);
            // Each AAC frame covers 1024 samples, so one step at 44100 Hz is about 0.02322 s.
            double step = 1024.0 / 44100;
            byte[][] payloads = { Bytes("21"), Bytes("2100490090"), Bytes("21004A"), Bytes("211122334455") };
            // WriteSample returns false for the first ADTS frame and stores no sample for it; the
            // stsd checked below reflects the configuration carried by the stream.
            Assert.False(writerTrack.WriteSample(mdat, Package(Adts(payloads[0]), 0, step)));
            for (int i = 1; i < payloads.Length; i++)
                Assert.True(writerTrack.WriteSample(mdat, Package(Adts(payloads[i]), i * step, (i + 1) * step)));
            writerTrack.WriteFrame(mdat);

            // stsd: mp4a entry (2 channels, 16 bit, 44100 Hz) with esds: ES_ID 2, AAC audio, buffer 6144, DSI 1210, SL 2
            Assert.Equal(H("0000005B 73747364 00000000 00000001 0000004B 6D703461 000000000000 0001 00000000 00000000 0002 0010 0000 0000 AC440000"
                + " 00000027 65736473 00000000 03 19 0002 10 04 11 40 15 001800 00000000 00000000 05 02 1210 06 01 02"),
                Hex(trak.FindBox<Codec.Dsp.SampleDescriptionBox>().Write(null)));

            Mp4TrackReader reader = new Mp4TrackReader(trak, 2, new BoxReader(file));
            Assert.Equal(TrackTypes.AAC, reader.trackInfo.TrackType);
            Assert.Equal(44100, reader.trackInfo.Audio.SampleFrequency);
            Assert.Equal(2, reader.trackInfo.Audio.Channels);
            Assert.Equal(new byte[] { 0x12, 0x10 }, reader.trackInfo.Audio.DecoderData);
            // Only payloads 1 to 3 come back, stripped of their ADTS headers, and their start
            // times restart at zero: the one read at i starts at (i - 1) * step.
            for (int i = 1; i < payloads.Length; i++)
            {
                MediaPackage sample = reader.ReadNextPackage();
                Assert.Equal(payloads[i], sample.Buffer);
                Assert.Equal((i - 1) * step, sample.startTime, 9);
            }
            Assert.Null(reader.ReadNextPackage());
            // Three stored frames make a duration of three steps.
            Assert.Equal(3 * step, reader.GetDuration().TotalSeconds, 6);
        }

        [Fact]
        public void BoxesWriteTheStandardLayouts()
        {
            // Deltas are run-length coded: 100, 100, 100, 50, 50 become two entries, three of 100
            // and two of 50.
            TimeToSampleBox stts = new TimeToSampleBox(0);
            foreach (uint delta in new uint[] { 100, 100, 100, 50, 50 })
                stts.AppendSampleDelta(delta);
            Assert.Equal(H("00000020 73747473 00000000 00000002 00000003 00000064 00000002 00000032"), Hex(stts.Write(null)));
            // FindSample takes a zero-based index here. Sample 4 starts at 3 * 100 + 50 = 350 and
            // lasts 50, and time 350 maps back to sample 4.
            SampleInfo fourth = stts.FindSample(4);
            Assert.Equal(350UL, fourth.Dts);
            Assert.Equal(50U, fourth.Duration);
            Assert.Equal(4UL, stts.GetSampleNumberAtTime(350));

            MediaHeaderBox mdhd = new MediaHeaderBox(0) { TimeScale = 90000, Duration = TimeSpan.FromSeconds(2) };
            // One day after the MP4 time epoch gives 86400 seconds for both times. Two seconds at
            // 90000 ticks per second is 180000 ticks.
            mdhd.CreationTime = mdhd.ModificationTime = new DateTime(1904, 1, 2);
            Assert.Equal(H("00000020 6D646864 00000000 00015180 00015180 00015F90 0002BF20 55C4 0000"), Hex(mdhd.Write(null)));

            HandlerBox hdlr = new HandlerBox(0) { HandlerType = Mp4.Types.HandlerKind.Video };
            Assert.Equal(H("0000002E 68646C72 00000000 00000000 76696465 00000000 00000000 00000000 4D656469612048616E646C6572 00"), Hex(hdlr.Write(null)));

            // a self-contained 'url ' entry carries no location; another one does
            DataReferenceBox dref = new DataReferenceBox(0);
            // The entry passed true is a 12-byte box with flag 1 and no location. The other has
            // flag 0 and its name with a terminating zero: 12 + 5 + 1 = 18 bytes.
            dref.AddEntry(true, "");
            dref.AddEntry(false, "a.mp4");
            Assert.Equal(H("0000002E 64726566 00000000 00000002 0000000C 75726C20 00000001 00000012 75726C20 00000000 612E6D7034 00"),
                Hex(dref.Write(null)));

            App.Sampling.ShadowSync.SampleSizeBox stsz = new App.Sampling.ShadowSync.SampleSizeBox(0);
            // With the common sample size left at 0, the box lists every entry size, here 5 and 4.
            stsz.EntrySize.AddRange(new uint[] { 5, 4 });
            Assert.Equal(H("0000001C 7374737A 00000000 00000000 00000002 00000005 00000004"), Hex(stsz.Write(null)));
        }

        [Fact]
        public void FlvHeaderAndTagsParse()
        {
            byte[] header = new BoxHeader { hasAudio = true, hasVideo = true }.Serialize();
            // The serialized header is 13 bytes, which is why tag parsing below starts at index
            // 13.
            Assert.Equal("464C5601050000000900000000", Convert.ToHexString(header));

            byte[] meta = Bytes("02 000A 6F6E4D65746144617461 08 00000005"
                + "0008 6475726174696F6E 00 4029000000000000"     // duration = 12.5
                + "0006 73746572656F 01 01"                        // stereo = true
                + "0005 74696D6573 0A 00000002 00 3FF0000000000000 00 4000000000000000" // times = [1, 2]
                + "0004 696E666F 08 00000001 0001 61 01 01 0000 09" // info = { a: true }
                + "0007 656E636F646572 02 0003 616263"              // encoder = "abc"
                + "0000 09");
            byte[] video = Bytes("17 01 000000 65889900");         // key frame, AVC NALU
            byte[] audio = Bytes("AF 01 214980");                  // AAC 44 kHz 16 bit stereo, raw
            List<byte> file = new List<byte>(header);
            // Each tuple holds the tag type, the payload and the timestamp in milliseconds.
            foreach (var tag in new[] { (18, meta, 0), (9, video, 0x01123456), (8, audio, 40) })
            {
                int size = tag.Item2.Length, time = tag.Item3;
                // An 11-byte tag header: type, 24-bit payload size, the low 24 timestamp bits, the
                // high timestamp byte, then a zero three-byte stream id. 0x01123456 is thus stored
                // as 12 34 56 followed by 01.
                file.AddRange(new byte[] { (byte)tag.Item1, (byte)(size >> 16), (byte)(size >> 8), (byte)size,
                    (byte)(time >> 16), (byte)(time >> 8), (byte)time, (byte)(time >> 24), 0, 0, 0 });
                file.AddRange(tag.Item2);
                // Each tag is followed by its total size, 11 header bytes plus the payload, as
                // four bytes of which only the last is set here.
                file.AddRange(new byte[] { 0, 0, 0, (byte)(11 + size) });
            }
            byte[] buffer = file.ToArray();

            uint index = 13;
            // FLVTag moves index past the tag and its trailing size, so successive constructions
            // walk the buffer and index finishes at its length.
            FLVTag metaTag = new FLVTag(buffer, ref index);
            Assert.Equal(FLVTagTypes.ScriptData, metaTag.TagType);
            Assert.Equal(12.5, metaTag.ObjectValues["duration"].DataValue);
            Assert.Equal(true, metaTag.ObjectValues["stereo"].DataValue);
            Assert.Equal("abc", metaTag.ObjectValues["encoder"].DataValue);
            Assert.Equal(new object[] { 1.0, 2.0 }, ((List<ObjectDataReference>)metaTag.ObjectValues["times"].DataValue).Select(v => v.DataValue));
            Assert.Equal(true, ((Dictionary<string, ObjectDataReference>)metaTag.ObjectValues["info"].DataValue)["a"].DataValue);

            FLVTag videoTag = new FLVTag(buffer, ref index);
            Assert.Equal(FLVFrameTypes.KeyFrame, videoTag.videoTag.FrameType);
            Assert.Equal(FLVVideoFormats.AVC, videoTag.videoTag.Format);
            Assert.Equal(AVCPacketType.NALU, videoTag.videoTag.AVC.AVCType);
            // The high byte is put back above the low 24 bits, giving 0x01123456.
            Assert.Equal(0x01123456, videoTag.TimestampComplete);
            Assert.Equal(Bytes("65889900"), videoTag.Data);

            FLVTag audioTag = new FLVTag(buffer, ref index);
            Assert.Equal(FLVSoundFormats.AAC, audioTag.audioTag.Format);
            Assert.Equal(KHzValues.KHz44, audioTag.audioTag.Khz);
            Assert.Equal(ChannelMode.Stereo, audioTag.audioTag.Channels);
            Assert.Equal(AACPacketType.Raw, audioTag.audioTag.AACType);
            // The timestamp of 40 ms reads back as 0.04 s.
            Assert.Equal(0.04, audioTag.TimestampCompleteSeconds);
            Assert.Equal(Bytes("214980"), audioTag.Data);
            Assert.Equal((uint)buffer.Length, index);
        }

        [Fact]
        public void AacConfigReadsAudioSpecificConfigAndSplitsAuHeaders()
        {
            // 0x1210 holds object type 2 (LC) in its first five bits, frequency index 4 (44100 Hz)
            // in the next four and channel configuration 2 in the next four. 0x1588 gives type 2,
            // index 11 (8000 Hz) and one channel.
            AACConfig stereo = new AACConfig("1210");
            Assert.Equal(44100, stereo.Frequency);
            Assert.Equal(2, stereo.Channels);
            Assert.Equal("LC", stereo.Profile);
            Assert.Equal(1024, stereo.FrameSize);
            Assert.Equal(1024.0 / 44100, stereo.PtsIncrement);
            Assert.Equal("FF00020044AC0000000000000000000002001210", stereo.WaveFormat.ToHexString());

            AACConfig mono = new AACConfig("1588");
            Assert.Equal(8000, mono.Frequency);
            Assert.Equal(1, mono.Channels);
            Assert.Equal("LC", mono.Profile);
            Assert.Equal("FF000100401F0000000000000000000002001588", mono.WaveFormat.ToHexString());

            // RFC 3640 AAC-hbr: 32 bits of AU headers, sizes 2 and 3 (13 bits each, 3-bit index)
            List<byte[]> units = stereo.ExpandAU(Bytes("0020 0010 0018 AABB CCDDEE"));
            Assert.Equal(new[] { Bytes("AABB"), Bytes("CCDDEE") }, units);
        }
    }
}

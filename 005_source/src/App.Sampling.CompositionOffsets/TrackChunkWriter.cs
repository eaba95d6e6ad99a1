/*
 * Samples are written in arrival order, but their timing and size entries are recorded as soon as
 * each one is added, before its chunk is written. Call Add once per sample, in order, and Flush
 * once at the end. Each chunk's offset is taken from the writer's stream position at the moment
 * the chunk starts, so other data may go between chunks as long as each chunk's bytes stay
 * together.
 */
using System;
using System.Collections.Generic;
using Containers;
using EvtaFen.IO.Containers;

namespace App.Sampling.CompositionOffsets
{
    /// <summary>
    /// Writes a track's samples into the media data, samplesPerChunk to a chunk, and fills the track's
    /// stts, stsz, stsc and stco; Flush writes what is left and sets the track and media durations.
    /// </summary>
    internal sealed class TrackChunkWriter
    {
        private readonly App.Boxes.TrakBox _track;
        private readonly int _samplesPerChunk;
        private readonly int _sampleDescriptionIndex;
        private readonly List<MediaPackage> _pending = new List<MediaPackage>();

        public TrackChunkWriter(App.Boxes.TrakBox track, int samplesPerChunk, int sampleDescriptionIndex)
        {
            _track = track;
            _samplesPerChunk = samplesPerChunk;
            _sampleDescriptionIndex = sampleDescriptionIndex;
        }

        public void Add(BoxWriter writer, MediaPackage package)
        {
            Mp4.SampleTables.TimeToSampleBox times = _track.FindBox<Mp4.SampleTables.TimeToSampleBox>();
            uint timeScale = _track.FindBox<Mp4.Boxes.MediaHeaderBox>().TimeScale;
            // Times are in seconds, scaled to media units and rounded; a 0.04 s sample at
            // timescale 90000 gives a delta of 3600.
            uint delta = (uint)Math.Round((package.endTime - package.startTime) * timeScale);
            times.AppendSampleDelta(delta);
            times.TotalDuration += delta;
            _track.FindBox<App.Sampling.ShadowSync.SampleSizeBox>().EntrySize.Add((uint)package.DataLength);

            _pending.Add(package);
            // With samplesPerChunk 10, the tenth Add writes the chunk and empties the list.
            if (_pending.Count >= _samplesPerChunk)
                WriteChunk(writer);
        }

        public void Flush(BoxWriter writer)
        {
            // WriteChunk does nothing when the list is empty, so Flush after an exact multiple of
            // samplesPerChunk adds no empty chunk.
            WriteChunk(writer);
            Mp4.Boxes.MediaHeaderBox mediaHeader = _track.FindBox<Mp4.Boxes.MediaHeaderBox>();
            ulong total = _track.FindBox<Mp4.SampleTables.TimeToSampleBox>().TotalDuration;
            // Converts the summed units back to seconds; 180000 units at 90000 give 2 s.
            mediaHeader.Duration = TimeSpan.FromSeconds((double)total / mediaHeader.TimeScale);
            _track.FindBox<Mp4.MediaHeaders.TrackHeaderBox>().Duration = mediaHeader.Duration;
        }

        private void WriteChunk(BoxWriter writer)
        {
            if (_pending.Count == 0)
                return;
            Headers.ChunkOffsetBox offsets = _track.FindBox<Headers.ChunkOffsetBox>();
            // The position is taken before any sample bytes go out, so the offset points at the
            // chunk's first sample; it is stored as 32 bits.
            offsets.ChunkOffsets.Add((uint)writer.stream.Position);
            // The chunk number passed is the count after adding, so numbering starts at 1.
            _track.FindBox<Mp4.Tables.SampleToChunkBox>().AddChunk((uint)offsets.ChunkOffsets.Count, (uint)_pending.Count, (uint)_sampleDescriptionIndex);
            foreach (MediaPackage package in _pending)
            {
                writer.WriteRange(package.Buffer, 0, package.DataLength);
            }
            _pending.Clear();
        }
    }
}

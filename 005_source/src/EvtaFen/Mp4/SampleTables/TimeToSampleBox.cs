/*
 * Keeps a run-length table of sample durations, serializes it, and converts between sample numbers
 * and decode times by walking the runs in order. AppendSampleDelta builds the table one sample at
 * a time, merging equal consecutive deltas. FindSample and GetSampleNumberAtTime read the table
 * using zero-based sample numbers. The file also holds small box and data classes, including the
 * SampleInfo result that FindSample fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Boxes;
using Containers;
using Mp4.Boxes;
using Mp4.Types;

namespace Mp4.SampleTables
{
    /// <summary>
    /// The number of consecutive samples that have the same duration.
    /// This also provides a mapping from time to sample number.
    /// </summary>
    internal sealed class TimeToSampleBox : FullBox
    {
        #region Fields

        /// <summary>
        /// No method here updates TotalDuration. IsBeforeDuration compares against whatever value
        /// was assigned from outside.
        /// </summary>
        internal UInt64 TotalDuration;
        public List<TimeToSampleEntry> TimeToSampleEntries = new List<TimeToSampleEntry>();

        #endregion

        #region Constructors

        public TimeToSampleBox(Byte version)
            : base(BoxTypes.stts, version, 0)
        {
        }

        #endregion Constructors

        #region Methods

        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            // The entry count comes first, then 8 bytes per run (sample count, delta).
            data.WriteUInt32((UInt32)TimeToSampleEntries.Count);
            foreach (var entry in TimeToSampleEntries)
            {
                data.WriteUInt32(entry.SampleCount);
                data.WriteUInt32(entry.SampleDelta);
            }
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods

        #region Methods

        /// <summary>
        /// Walks the runs until the cumulative count passes sampleNumber, then steps back inside
        /// that run. With runs (3,100),(2,50), sample 4 gives Index 1, Offset 1, Duration 50, and
        /// Dts 400 - 50 = 350.
        /// </summary>
        public SampleInfo FindSample(UInt64 sampleNumber)
        {
            var retVal = new SampleInfo();
            for (int i = 0; i < TimeToSampleEntries.Count; i++)
            {
                var entry = TimeToSampleEntries[i];
                retVal.SampleCount += entry.SampleCount;
                retVal.Dts += entry.SampleCount * entry.SampleDelta;
                retVal.Index = i;
                if (retVal.SampleCount > sampleNumber)
                {
                    var stepBack = retVal.SampleCount - sampleNumber;
                    retVal.SampleCount = retVal.SampleCount - stepBack;
                    retVal.Dts = retVal.Dts - stepBack * entry.SampleDelta;
                    retVal.Offset = entry.SampleCount - stepBack;
                    retVal.Duration = entry.SampleDelta;
                    return retVal;
                }
            }
            // Reached when the list is empty or sampleNumber is at or beyond the total. Totals are
            // returned with Duration and Offset 0; Index is the last run, or 0 when the list is
            // empty.
            return retVal;
        }

        #endregion Methods

        #region Methods

        public bool IsBeforeDuration(UInt64 time)
        {
            return (time < TotalDuration);
        }

        #endregion Methods

        #region Methods

        /// <summary>
        /// Extends the last run when the delta matches, otherwise starts a new run. Deltas 100,
        /// 100, 50 give (2,100),(1,50).
        /// </summary>
        public void AppendSampleDelta(UInt32 delta)
        {
            if (TimeToSampleEntries.LongCount() == 0)
                TimeToSampleEntries.Add(new TimeToSampleEntry
                {
                    SampleCount = 1,
                    SampleDelta = delta
                });
            else if (TimeToSampleEntries.Last().SampleDelta == delta)
                TimeToSampleEntries.Last().SampleCount++;
            else
                TimeToSampleEntries.Add(new TimeToSampleEntry
                {
                    SampleCount = 1,
                    SampleDelta = delta
                });
        }

        #endregion Methods

        #region Methods

        /// <summary>
        /// Returns the number of whole deltas elapsed in the first run whose end reaches time. With
        /// (3,100),(2,50), time 250 gives 2, time 300 gives 3, and time 320 gives 3 + 20/50 = 3.
        /// Any time past the end returns 0. A reached run with delta 0 throws
        /// DivideByZeroException.
        /// </summary>
        public UInt64 GetSampleNumberAtTime(UInt64 time)
        {
            UInt64 deltaUnits = 0;
            UInt64 sampleIndex = 0;
            UInt64 cumulative = 0;
            foreach (var entry in TimeToSampleEntries)
            {
                deltaUnits = entry.SampleCount * entry.SampleDelta;
                if (cumulative + deltaUnits >= time)
                {
                    var delta = deltaUnits - (time - cumulative);
                    return sampleIndex + ((deltaUnits - delta) / entry.SampleDelta);
                }
                sampleIndex += entry.SampleCount;
                cumulative += entry.SampleCount * entry.SampleDelta;
            }
            return 0;
        }

        #endregion Methods
    }

    internal sealed class EditListEntry
    {
        #region Fields

        public UInt64 SegmentDuration;
        public Int64 MediaTime;
        public Int16 MediaRateInteger;
        public Int16 MediaRateFraction;

        #endregion
    }

    internal sealed class EsdsBox : FullBox
    {
        #region Fields

        /// <summary>
        /// Elementary stream descriptor
        /// </summary>
        public EsDescriptor ES;

        #endregion

        #region Constructors

        public EsdsBox(byte version)
            : base(BoxTypes.esds, version, 0)
        {
            // ES is created here so that Write can serialize it without a null check.
            this.ES = new EsDescriptor();
        }

        #endregion Constructors

        #region Methods

        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            data = ES.WriteDescriptor(data);
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }

    internal sealed class TrackReferenceBox : Box
    {
        #region Fields

        public List<UInt32> TrackIDs;

        #endregion

        #region Methods

        /// <summary>
        /// No count is written, so the payload is 4 bytes per id. TrackIDs must be assigned before
        /// Write runs, because a null list throws in the foreach.
        /// </summary>
        public override BoxWriter Write(BoxWriter parent)
        {
            var data = new BoxWriter();
            foreach (var trackId in TrackIDs)
                data.WriteUInt32(trackId);
            data.AppendTo(parent);
            return base.Write(data);
        }

        #endregion Methods
    }

    /// <summary>
    /// FindSample fills these fields: Dts is the sample's decode time, Duration its delta, Index
    /// the run it falls in, Offset its position within that run, and SampleCount the sample number
    /// found.
    /// </summary>
    internal sealed class SampleInfo
    {
        #region Fields

        public UInt64 Dts;
        public UInt32 Duration;
        public UInt64 SampleCount;
        public Int32 Index;
        public UInt64 Offset;
        #endregion
    }

    internal sealed class AvcFrame
    {
        #region Fields

        public EvtaFen.IO.Containers.MediaPackage frameData;
        public Byte[] sps;
        public Byte[] pps;

        #endregion
    }
}

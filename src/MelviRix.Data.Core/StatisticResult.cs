using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// The statistics of one channel between the cursors.
    /// </summary>
    public struct SChannelStatisticResult
    {
        public TagInfo TagInfo;
        /// <summary>
        /// False when the channel had no good sample to compute from.
        /// </summary>
        public bool Valid;
        public double Min;
        public double Max;
        public double Average;
        public double RMS;
    }

    /// <summary>
    /// The statistics of a monitor group between cursor A and cursor B.
    /// </summary>
    public class StatisticResult
    {
        public int MonitorGroupNo { get; set; }
        public long CursorA { get; set; }
        public long CursorB { get; set; }
        /// <summary>
        /// The time of the sample at cursor A.
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// The time of the sample at cursor B.
        /// </summary>
        public DateTime EndTime { get; set; }
        public double Interval { get; set; }
        public List<SChannelStatisticResult> StatisticList { get; set; }

        public StatisticResult()
        {
            StatisticList = new List<SChannelStatisticResult>();
        }
    }
}

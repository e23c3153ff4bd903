using System;

namespace MelviRix.Data.Core
{
    public enum AlarmType
    {
        High,
        Low
    }

    /// <summary>
    /// One alarm of a channel. Alarms sort by on time, then channel number, type and level.
    /// </summary>
    public class AlarmInfo : IComparable<AlarmInfo>
    {
        public TagInfo Tag { get; set; }
        public AlarmType Type { get; set; }
        public int Level { get; set; }
        public DateTime OnTime { get; set; }
        public DateTime OffTime { get; set; }
        /// <summary>
        /// The sample positions of the on and off times, for the relative time mode.
        /// </summary>
        public long OnPosition { get; set; }
        public long OffPosition { get; set; }
        public double Interval { get; set; }

        public int CompareTo(AlarmInfo other)
        {
            int result = OnTime.CompareTo(other.OnTime);
            if (result == 0)
            {
                result = Tag.channelInfo.no.CompareTo(other.Tag.channelInfo.no);
            }
            if (result == 0)
            {
                result = Type.CompareTo(other.Type);
            }
            if (result == 0)
            {
                result = Level.CompareTo(other.Level);
            }
            return result;
        }
    }
}

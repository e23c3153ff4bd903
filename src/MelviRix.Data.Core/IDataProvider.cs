using System;
using System.Collections.Generic;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// The recorded samples of a monitor group; the caller of the report library hands it in.
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// The sampling interval in seconds.
        /// </summary>
        double Interval { get; }
        int TagNum { get; }
        IList<TagInfo> Tags { get; }

        void GetTime(long position, ref DateTime time);
        /// <summary>
        /// Reads the sample of the tag at channelIndex in Tags; the high byte of status holds its
        /// DataStatus.
        /// </summary>
        void GetData(int channelIndex, long position, ref double value, ref ushort status);
    }
}

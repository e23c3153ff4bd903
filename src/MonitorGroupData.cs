/*
 * Holds the state a report needs for one monitor group: the data provider, display settings, group
 * number, the channels chosen for the report and two cursor positions.
 */
using MelviRix.Data.Core;
using System;
using System.Collections.Generic;

namespace MelviRix.Report
{
    /// <summary>
    /// 组监控需要的数据
    /// </summary>
    public class MonitorGroupData
    {
        public Boolean Used { get; set; }
        public IDataProvider Provider { get; set; }
        public DisplaySetting DisplaySetting { get; set; }
        public Int32 MonitorGroupNo { get; set; }
        /// <summary>
        /// Reads the provider's sampling interval on each access, or 0 when no provider is set.
        /// </summary>
        public Double Interval
        {
            get
            {
                Double interval = 0;
                if (Provider != null)
                {
                    interval = Provider.Interval;
                }

                return interval;
            }
        }

        public List<SChannelSetting> Channels { get; set; }

        public Int64 CursorA { get; set; }
        public Int64 CursorB { get; set; }

        /// <summary>
        /// A new group starts as used and has no channels, and -1 marks the group number and both
        /// cursors as unset.
        /// </summary>
        public MonitorGroupData()
        {
            Used = true;
            Provider = null;
            DisplaySetting = null;
            MonitorGroupNo = -1;
            Channels = new List<SChannelSetting>();
            CursorA = -1;
            CursorB = -1;
        }
    }
}

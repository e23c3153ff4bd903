/*
 * Turns an alarm into the display strings of one list row, with the label mode shaping the channel
 * label and the time mode shaping the on and off times.
 */
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// An alarm as a row of the alarm list shows it.
    /// </summary>
    public class AlarmItem
    {
        public string ChannelLabel { get; private set; }
        public string AlarmTypeStr { get; private set; }
        public int AlarmLevel { get; private set; }
        public string AlarmOnTimeStr { get; private set; }
        public string AlarmOffTimeStr { get; private set; }

        public AlarmItem(AlarmInfo alarm, LabelMode labelMode, int timeMode)
        {
            // With ChannelNoAndTagName, a tag named Voltage on channel 1 shows as "1 Voltage"
            // unless a ChannelNoConvertor is set.
            ChannelLabel = alarm.Tag.GetTagDisplayTitle(labelMode);
            AlarmTypeStr = alarm.Type.ToString();
            AlarmLevel = alarm.Level;
            // In the relative time mode, position 5 at 0.1 s gives "00:00:00.500"; any other mode
            // gives the absolute time to milliseconds.
            AlarmOnTimeStr = DataUtility.GetDateTimeStr(alarm.OnTime, alarm.OnPosition, alarm.Interval, timeMode);
            AlarmOffTimeStr = DataUtility.GetDateTimeStr(alarm.OffTime, alarm.OffPosition, alarm.Interval, timeMode);
        }
    }
}

using System;

namespace MelviRix.Data.Core
{
    public static class DataUtility
    {
        /// <summary>
        /// The time mode that shows the time elapsed since the first sample; any other mode
        /// shows the absolute time.
        /// </summary>
        public const int RelativeTimeMode = 1;

        public static string GetDateTimeStr(DateTime time)
        {
            return time.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// Gives the absolute time of the sample at position, or in the relative time mode the
        /// elapsed time position × interval, as hours:mm:ss.fff.
        /// </summary>
        public static string GetDateTimeStr(DateTime time, long position, double interval, int timeMode)
        {
            if (timeMode == RelativeTimeMode)
            {
                TimeSpan elapsed = TimeSpan.FromMilliseconds(Math.Round(position * interval * 1000));
                return string.Format("{0:00}:{1:mm\\:ss\\.fff}", Math.Floor(elapsed.TotalHours), elapsed);
            }
            return time.ToString("yyyy/MM/dd HH:mm:ss.fff");
        }

        /// <summary>
        /// Gives a time difference as hours:mm:ss fff, the hours counting whole days too, with a
        /// minus sign when it is negative: 25 h 1.5 s gives "25:00:01 500".
        /// </summary>
        public static string GetTimeSpanStr(TimeSpan span)
        {
            TimeSpan length = span.Duration();
            return (span < TimeSpan.Zero ? "-" : "") + string.Format("{0:00}:{1:mm\\:ss\\ fff}", Math.Floor(length.TotalHours), length);
        }

        /// <summary>
        /// Gives a sampling interval in seconds as text: 0.1 gives "100ms", 1 gives "1s" and 60
        /// gives "1min".
        /// </summary>
        public static string GetIntervalStr(double seconds)
        {
            if (seconds < 1)
            {
                return (seconds * 1000).ToString("0.###") + "ms";
            }
            if (seconds < 60 || seconds % 60 != 0)
            {
                return seconds.ToString("0.###") + "s";
            }
            return (seconds / 60).ToString("0.###") + "min";
        }
    }
}

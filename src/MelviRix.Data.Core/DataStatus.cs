namespace MelviRix.Data.Core
{
    /// <summary>
    /// The status in the high byte of a sample word. Zero is a good sample and goes by three
    /// names: NONE, Normal and OK.
    /// </summary>
    public enum DataStatus : byte
    {
        NONE = 0,
        Normal = 0,
        OK = 0,
        Overflow = 1,
        Underflow = 2,
        Burnout = 3,
        Error = 4
    }

    public static class DataStatusHelper
    {
        /// <summary>
        /// The label shown in a cell instead of a faulty value.
        /// </summary>
        public static string GetStatusLabel(DataStatus status)
        {
            switch (status)
            {
                case DataStatus.Overflow:
                    return "+Over";
                case DataStatus.Underflow:
                    return "-Over";
                default:
                    return status.ToString();
            }
        }
    }
}

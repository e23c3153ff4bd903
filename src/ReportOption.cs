/*
 * Defines the per-channel record gathered for each used wave and the result codes returned by
 * report setup and finishing.
 */
namespace MelviRix.Report
{
    using MelviRix.Data.Core;

    public struct SChannelSetting
    {
        public int ChannelIndex;
        public TagInfo Tag;
        public WaveSetting Wave;
    }

    public enum ReportErrorCode
    {
        None = 0,
        ReportFileOccupied = 1,
        MakeReportFailed = 2

    }

}

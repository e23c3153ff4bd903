/*
 * Runs one of three report makers over ten in-memory samples of three tags, the way the
 * application would. Main checks the arguments and copies the trend image into the output folder.
 * It then builds the provider, the report setting, the cursor statistics and the alarms, all from
 * the same provider, and feeds them to the maker through one call sequence. The provider's time
 * base, start time plus position × 0.1 s, ties these together: the setting's end time, the
 * statistics' cursor times and the alarm times all derive from it.
 */
using MelviRix.Data.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace MelviRix.Report.Example
{
    /// <summary>
    /// The recorded samples of the example, held in memory: values[position, channelIndex] and
    /// a status word for each of them.
    /// </summary>
    class MemoryDataProvider : IDataProvider
    {
        /// <summary>
        /// Time of position 0; GetTime adds position × Interval seconds to it.
        /// </summary>
        public DateTime StartTime;
        /// <summary>
        /// Indexed [position, channelIndex]; a position or channel outside the array's bounds makes
        /// GetData throw IndexOutOfRangeException.
        /// </summary>
        public double[,] Values;
        /// <summary>
        /// Same shape as Values; the high byte of each word holds the DataStatus, so a zero word is
        /// a good sample.
        /// </summary>
        public ushort[,] Statuses;

        public double Interval { get; set; }
        /// <summary>
        /// Derived from Tags, so Tags must be set before TagNum is read, or this throws
        /// NullReferenceException.
        /// </summary>
        public int TagNum { get { return Tags.Count; } }
        public IList<TagInfo> Tags { get; set; }

        public void GetTime(long position, ref DateTime time)
        {
            // Position 7 at an Interval of 0.1 gives 0.7 s after StartTime.
            time = StartTime.AddSeconds(position * Interval);
        }

        public void GetData(int channelIndex, long position, ref double value, ref ushort status)
        {
            value = Values[position, channelIndex];
            status = Statuses[position, channelIndex];
        }
    }

    /// <summary>
    /// Makes a report with the maker named on the command line, as the application does: it
    /// builds the report setting, statistics and alarms from in-memory data and runs the maker.
    /// </summary>
    class Program
    {
        const int GroupNo = 0;
        const int TimeMode = 0;
        const string TrendFileName = "trend.png";

        static int Main(string[] args)
        {
            // Fewer than two arguments or an unknown maker name prints the usage and exits with 1;
            // the name match is case-sensitive.
            if (args.Length < 2 || !new[] { "ReportMaker", "LVRT", "Power" }.Contains(args[0]))
            {
                Console.WriteLine("usage: dotnet run --project example -- <ReportMaker|LVRT|Power> <output folder> [template]");
                return 1;
            }
            // A relative folder resolves against the current directory, and the folder is created
            // if absent.
            string folder = Path.GetFullPath(args[1]);
            string templates = Path.Combine(AppContext.BaseDirectory, "templates");
            Directory.CreateDirectory(folder);
            // The copy overwrites any earlier trend image; a missing templates/trend.png beside
            // the program makes File.Copy throw and ends the run with an unhandled exception.
            File.Copy(Path.Combine(templates, TrendFileName), Path.Combine(folder, TrendFileName), true);

            MemoryDataProvider provider = MakeProvider();
            // Without a third argument the Report.docx in templates is used; the output folder
            // also becomes the setting's ResourceDictionary.
            ReportSetting setting = MakeSetting(provider, folder, args.Length > 2 ? args[2] : Path.Combine(templates, "Report.docx"));
            // Group 0 is the only monitor group MakeSetting gives a provider and display, and it
            // supplies the label mode and the cursor group.
            DisplaySetting display = setting.MonitorGroupDatas[0].DisplaySetting;
            List<StatisticResult> statistics = MakeStatistics(provider, display.groups[GroupNo]);
            SortedSet<AlarmInfo> alarms = MakeAlarms(provider);

            // The three makers take the same calls; dynamic lets one sequence run each of them.
            dynamic maker = args[0] == "ReportMaker" ? new ReportMaker() : args[0] == "LVRT" ? new LVRTReportMaker() : (object)new PowerReportMaker();
            // Setup binds the setting and group 0 before the calls below hand the maker the
            // prepared data.
            maker.Setup(setting, GroupNo);
            Console.WriteLine("PreMakeReport: " + maker.PreMakeReport());
            maker.MakeReportInfoData();
            // Only the file name is passed; the image itself was copied into the output folder
            // above.
            maker.MakeReportTrendImageData(TrendFileName);
            maker.MakeReportChannelSettingData();
            maker.MakeCurosrData(true);
            // Only the power maker is given a normal list, here as null.
            if (maker is PowerReportMaker)
            {
                maker.MakeNormalListData(null, display.labelMode, TimeMode);
            }
            maker.MakeDataStatisticData(statistics, display.labelMode, TimeMode);
            maker.MakeAlarmData(alarms, display.labelMode, TimeMode);
            string report = Path.Combine(folder, "report.docx");
            // For a ReportMaker the output path comes from the static ReportOutputFilePath and
            // PostMakeReport takes no arguments; the other makers are told the folder and the file
            // name report.docx.
            if (maker is ReportMaker)
            {
                report = ReportMaker.ReportOutputFilePath;
                Console.WriteLine("PostMakeReport: " + maker.PostMakeReport());
            }
            else
            {
                Console.WriteLine("PostMakeReport: " + maker.PostMakeReport(folder, "report.docx"));
            }
            // These paths are only printed; nothing here checks that the files exist.
            Console.WriteLine("Data: " + Path.Combine(folder, "report.json"));
            Console.WriteLine("Report: " + report);
            return 0;
        }

        /// <summary>
        /// Three tags sampled every 0.1 s; the temperature sensor burns out at position 7.
        /// </summary>
        static MemoryDataProvider MakeProvider()
        {
            // Ten positions × three channels; every status starts as zero, a good sample.
            MemoryDataProvider provider = new MemoryDataProvider
            {
                StartTime = new DateTime(2026, 12, 1, 9, 30, 0),
                Interval = 0.1,
                Tags = new List<TagInfo>
                {
                    new TagInfo { name = "Voltage", channelInfo = new ChannelInfo { no = 1, unit = "V" }, decimalPoint = 2 },
                    new TagInfo { name = "Current", channelInfo = new ChannelInfo { no = 2, unit = "A" }, decimalPoint = 3 },
                    new TagInfo { name = "Temperature", channelInfo = new ChannelInfo { no = 3, unit = "C" }, decimalPoint = 1 }
                },
                Values = new double[10, 3],
                Statuses = new ushort[10, 3]
            };
            // Position 9 gives 1590 V, 1.375 A and 29.5 C; current falls by 0.125 per step while
            // the other two rise.
            for (int position = 0; position < 10; position++)
            {
                provider.Values[position, 0] = 1500 + 10 * position;
                provider.Values[position, 1] = 2.5 - 0.125 * position;
                provider.Values[position, 2] = 25 + 0.5 * position;
            }
            // Burnout (3) shifted into the high byte gives 768, marking the temperature at
            // position 7 (0.7 s) as faulty.
            provider.Statuses[7, 2] = (ushort)((int)DataStatus.Burnout << 8);
            return provider;
        }

        static ReportSetting MakeSetting(MemoryDataProvider provider, string folder, string template)
        {
            // EndTime is 0.9 s after the start, the time of the last position, 9 × 0.1.
            ReportSetting setting = new ReportSetting
            {
                ReportTemplateFilePath = template,
                ResourceDictionary = folder,
                StartTime = provider.StartTime,
                EndTime = provider.StartTime.AddSeconds(0.9)
            };
            WaveSetting[] waves =
            {
                new WaveSetting { use = true, logicalChNo = 1, color = Color.FromArgb(0x12, 0x34, 0x56) },
                new WaveSetting { use = true, logicalChNo = 2, color = Color.Red },
                new WaveSetting { use = true, logicalChNo = 3, color = Color.Blue },
                // Logical channel 9 has no tag, so the report leaves it out.
                new WaveSetting { use = true, logicalChNo = 9, color = Color.Green }
            };
            // Cursor A at 2 and cursor B at 7 span 0.2 s to 0.7 s, so the statistics include the
            // burnout sample.
            DisplaySetting display = new DisplaySetting
            {
                groups = new[] { new GroupSetting { cursorA = 2, cursorB = 7, waves = waves } },
                labelMode = LabelMode.ChannelNoAndTagName
            };
            // Group 1 is added with Used = false and with no provider or display.
            setting.MonitorGroupDatas.Add(new MonitorGroupData { MonitorGroupNo = 0, Provider = provider, DisplaySetting = display });
            setting.MonitorGroupDatas.Add(new MonitorGroupData { MonitorGroupNo = 1, Used = false });

            // Each row is key, caption and content; the comment's content is empty.
            string[,] infos = { { "IDS_ProjectName", "Project name", "Grid test" }, { "IDS_ReportNo", "Report no.", "R-0042" }, { "IDS_Tester", "Tester", "J. Smith" }, { "IDS_Comment", "Comment", "" } };
            for (int i = 0; i < infos.GetLength(0); i++)
            {
                // Each item gets its one content added and also selected.
                ReportInfoItem item = new ReportInfoItem(infos[i, 0], infos[i, 1]);
                item.AddContentItem(infos[i, 2]);
                item.SelectedContent = infos[i, 2];
                setting.ReportInfoItems.Add(item);
            }
            // This item uses another constructor and gets no content here.
            setting.ReportInfoItems.Add(new ReportInfoItem("IDS_Client", "Client", false));
            return setting;
        }

        /// <summary>
        /// The statistics between the cursors; a channel with a faulty sample there is not valid.
        /// </summary>
        static List<StatisticResult> MakeStatistics(MemoryDataProvider provider, GroupSetting group)
        {
            // The cursor positions become times through the provider: 2 and 7 give 0.2 s and 0.7 s
            // after the start.
            DateTime start = default(DateTime), end = default(DateTime);
            provider.GetTime(group.cursorA, ref start);
            provider.GetTime(group.cursorB, ref end);
            StatisticResult result = new StatisticResult { MonitorGroupNo = 0, CursorA = group.cursorA, CursorB = group.cursorB, StartTime = start, EndTime = end, Interval = provider.Interval };
            for (int channel = 0; channel < provider.TagNum; channel++)
            {
                List<double> values = new List<double>();
                bool valid = true;
                // Both cursors are included, so positions 2 to 7 give six samples; if cursorA
                // exceeded cursorB the list would stay empty and values.Min() would throw
                // InvalidOperationException.
                for (long position = group.cursorA; position <= group.cursorB; position++)
                {
                    values.Add(provider.Values[position, channel]);
                    // The &= keeps valid false once any sample's high byte is not Normal; the
                    // temperature's burnout at 7 clears it, yet that value still goes into values.
                    valid &= provider.Statuses[position, channel] >> 8 == (int)DataStatus.Normal;
                }
                // Voltage runs 1520 to 1570, giving min 1520, max 1570 and average 1545; RMS is
                // the square root of the mean of the squares.
                result.StatisticList.Add(new SChannelStatisticResult
                {
                    TagInfo = provider.Tags[channel],
                    Valid = valid,
                    Min = values.Min(),
                    Max = values.Max(),
                    Average = values.Average(),
                    RMS = Math.Sqrt(values.Average(v => v * v))
                });
            }
            return new List<StatisticResult> { result };
        }

        static SortedSet<AlarmInfo> MakeAlarms(MemoryDataProvider provider)
        {
            SortedSet<AlarmInfo> alarms = new SortedSet<AlarmInfo>();
            // Each row is an on and off position for tag i: voltage 5 to 8 (0.5 s to 0.8 s),
            // current 1 to 3 (0.1 s to 0.3 s).
            long[,] spans = { { 5, 8 }, { 1, 3 } };
            for (int i = 0; i < spans.GetLength(0); i++)
            {
                // Row 0 is a High alarm of level 1 and row 1 a Low alarm of level 2. The set
                // orders alarms by AlarmInfo.CompareTo, so the current alarm at 0.1 s comes first,
                // and Add drops an alarm that compares equal to one already present.
                alarms.Add(new AlarmInfo
                {
                    Tag = provider.Tags[i],
                    Type = i == 0 ? AlarmType.High : AlarmType.Low,
                    Level = i + 1,
                    OnTime = provider.StartTime.AddSeconds(spans[i, 0] * provider.Interval),
                    OffTime = provider.StartTime.AddSeconds(spans[i, 1] * provider.Interval),
                    OnPosition = spans[i, 0],
                    OffPosition = spans[i, 1],
                    Interval = provider.Interval
                });
            }
            return alarms;
        }
    }
}

/*
 * Supplies the fixed inputs the report tests share: a fake data provider with predictable values,
 * and a setting with one used and one unused group. It also supplies one statistics result and two
 * alarms. Make runs a maker's steps in a fixed order, from Setup and PreMakeReport to
 * PostMakeReport. Data and DocumentXml read back the JSON file and the document body so tests can
 * check single cells. Each test gets its own temp folder, which serves as the resource folder
 * holding trend.png and report.json.
 */
using MelviRix.Data.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using Xunit;

// The makers and the engine keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviRix.Report.Tests
{
    /// <summary>
    /// The caller's part: three tags sampled every 0.1 s from StartTime; the temperature burns
    /// out at position 7.
    /// </summary>
    class TestDataProvider : IDataProvider
    {
        public static readonly DateTime StartTime = new DateTime(2026, 12, 1, 9, 30, 0);

        /// <summary>
        /// Seconds per sample. Tests raise it to stretch time without changing any value.
        /// </summary>
        public double Interval { get; set; } = 0.1;
        public int TagNum { get { return Tags.Count; } }
        /// <summary>
        /// Decimal points 2, 3 and 1 set how each channel prints, so voltage at position 2 shows
        /// "1520.00" and temperature "26.0".
        /// </summary>
        public IList<TagInfo> Tags { get; } = new List<TagInfo>
        {
            new TagInfo { name = "Voltage", channelInfo = new ChannelInfo { no = 1, unit = "V" }, decimalPoint = 2 },
            new TagInfo { name = "Current", channelInfo = new ChannelInfo { no = 2, unit = "A" }, decimalPoint = 3 },
            new TagInfo { name = "Temperature", channelInfo = new ChannelInfo { no = 3, unit = "" }, decimalPoint = 1 }
        };

        public void GetTime(long position, ref DateTime time)
        {
            // Position 7 at 0.1 s gives StartTime + 0.7 s.
            time = StartTime.AddSeconds(position * Interval);
        }

        public void GetData(int channelIndex, long position, ref double value, ref ushort status)
        {
            // Each channel is a straight line in position: voltage reads 1520 and 1570 at
            // positions 2 and 7, temperature 26 and 28.5. Every call builds all three values and
            // picks one by index.
            value = new[] { 1500 + 10 * position, 2.5 - 0.125 * position, 25 + 0.5 * position }[channelIndex];
            // Burnout is shifted into the upper byte and ORed with a low byte. Every other channel
            // and position gets status 0.
            status = (ushort)(channelIndex == 2 && position == 7 ? (int)DataStatus.Burnout << 8 | 0x12 : 0);
        }
    }

    static class TestReport
    {
        public static readonly string Templates = Path.Combine(AppContext.BaseDirectory, "templates");

        public static string NewFolder()
        {
            // A GUID name keeps each test's files apart.
            string folder = Path.Combine(Path.GetTempPath(), "report-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Make passes only the name "trend.png", so the image must sit in this folder.
            File.Copy(Path.Combine(Templates, "trend.png"), Path.Combine(folder, "trend.png"));
            return folder;
        }

        /// <summary>
        /// Group 0 is used, with cursors 2 and 7 and waves for channels 1 to 3; group 1 is not.
        /// </summary>
        public static ReportSetting Setting(string folder, TestDataProvider provider = null)
        {
            // Data reads report.json from ResourceDictionary. EndTime is one second after
            // StartTime, which sets StopTime.
            ReportSetting setting = new ReportSetting
            {
                ReportTemplateFilePath = Path.Combine(Templates, "Report.docx"),
                ResourceDictionary = folder,
                StartTime = TestDataProvider.StartTime,
                EndTime = TestDataProvider.StartTime.AddSeconds(1)
            };
            // The first colour packs to 0x563412 in the channel rows, Red to 0x0000FF.
            WaveSetting[] waves =
            {
                new WaveSetting { use = true, logicalChNo = 1, color = Color.FromArgb(0x12, 0x34, 0x56) },
                new WaveSetting { use = true, logicalChNo = 2, color = Color.Red },
                new WaveSetting { use = true, logicalChNo = 3, color = Color.Blue }
            };
            DisplaySetting display = new DisplaySetting
            {
                groups = new[] { new GroupSetting { cursorA = 2, cursorB = 7, waves = waves } },
                labelMode = LabelMode.ChannelNoAndTagName
            };
            // Passing a provider lets a test change the interval. Group 1 has neither provider nor
            // display setting and is marked unused.
            setting.MonitorGroupDatas.Add(new MonitorGroupData { MonitorGroupNo = 0, Provider = provider ?? new TestDataProvider(), DisplaySetting = display });
            setting.MonitorGroupDatas.Add(new MonitorGroupData { MonitorGroupNo = 1, Used = false });
            ReportInfoItem item = new ReportInfoItem("IDS_ProjectName", "Project name");
            item.SelectedContent = "Grid test";
            setting.ReportInfoItems.Add(item);
            // Built with false, this item writes no key into the data file.
            setting.ReportInfoItems.Add(new ReportInfoItem("IDS_Client", "Client", false) { SelectedContent = "Nobody" });
            return setting;
        }

        public static List<StatisticResult> Statistics()
        {
            TestDataProvider provider = new TestDataProvider();
            // Cursors 2 and 7 at 0.1 s put the times at StartTime + 0.2 s and + 0.7 s, a 0.5 s
            // difference.
            StatisticResult result = new StatisticResult { MonitorGroupNo = 0, CursorA = 2, CursorB = 7, StartTime = TestDataProvider.StartTime.AddSeconds(0.2), EndTime = TestDataProvider.StartTime.AddSeconds(0.7), Interval = 0.1 };
            result.StatisticList.Add(new SChannelStatisticResult { TagInfo = provider.Tags[0], Valid = true, Min = 1520, Max = 1570, Average = 1545, RMS = 1545.5 });
            // An invalid result has no values set, and its row prints "-" in every value cell.
            result.StatisticList.Add(new SChannelStatisticResult { TagInfo = provider.Tags[2], Valid = false });
            return new List<StatisticResult> { result };
        }

        /// <summary>
        /// Two alarms, added latest first.
        /// </summary>
        public static SortedSet<AlarmInfo> Alarms()
        {
            TestDataProvider provider = new TestDataProvider();
            SortedSet<AlarmInfo> alarms = new SortedSet<AlarmInfo>();
            // Positions agree with the times at 0.1 s a sample: on position 5 is + 0.5 s and off
            // position 8 is + 0.8 s.
            alarms.Add(new AlarmInfo { Tag = provider.Tags[0], Type = AlarmType.High, Level = 2, OnTime = TestDataProvider.StartTime.AddSeconds(0.5), OffTime = TestDataProvider.StartTime.AddSeconds(0.8), OnPosition = 5, OffPosition = 8, Interval = 0.1 });
            alarms.Add(new AlarmInfo { Tag = provider.Tags[1], Type = AlarmType.Low, Level = 1, OnTime = TestDataProvider.StartTime.AddSeconds(0.1), OffTime = TestDataProvider.StartTime.AddSeconds(0.3), OnPosition = 1, OffPosition = 3, Interval = 0.1 });
            return alarms;
        }

        /// <summary>
        /// Runs every step of the maker as the application does; a null file name saves with
        /// PostMakeReport(), any other in the folder.
        /// </summary>
        public static ReportErrorCode Make(dynamic maker, ReportSetting setting, string fileName = "report.docx", int timeMode = 0)
        {
            // dynamic binds each call at run time by name, so any maker type with these methods
            // can be passed.
            maker.Setup(setting, 0);
            // The build stops the test here unless PreMakeReport succeeds.
            Assert.Equal(ReportErrorCode.None, maker.PreMakeReport());
            maker.MakeReportInfoData();
            maker.MakeReportTrendImageData("trend.png");
            maker.MakeReportChannelSettingData();
            maker.MakeCurosrData(true);
            // Statistics and alarms are built fresh on each call, so nothing carries over between
            // tests.
            maker.MakeDataStatisticData(Statistics(), LabelMode.ChannelNoAndTagName, timeMode);
            maker.MakeAlarmData(Alarms(), LabelMode.ChannelNoAndTagName, timeMode);
            // A null name saves by the maker's fixed path. Any other name saves into the resource
            // folder.
            return fileName == null ? maker.PostMakeReport() : maker.PostMakeReport(setting.ResourceDictionary, fileName);
        }

        public static JObject Data(string folder)
        {
            // Everything sits in a top-level "Report" object, and this returns that object.
            return (JObject)JObject.Parse(File.ReadAllText(Path.Combine(folder, "report.json")))["Report"];
        }

        public static string DocumentXml(string docxPath)
        {
            // A .docx file is a zip archive, and its body text is in word/document.xml.
            using (ZipArchive archive = ZipFile.OpenRead(docxPath))
            using (StreamReader reader = new StreamReader(archive.GetEntry("word/document.xml").Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

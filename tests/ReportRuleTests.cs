/*
 * Pins down the rules the report makers apply, mostly by building a full report with
 * TestReport.Make and reading single cells of the JSON data file. The rules cover which waves
 * become channels, what unused groups write, and how colours, labels, values, intervals and times
 * are formatted. They also cover how statistics and alarms fill their rows. Some tests call
 * DataHelper, DataUtility and TagInfoUtility directly. The last test drives the ReportWrapper
 * engine step by step, from initialise through replace, update, save and close, then checks that
 * closed or never-opened handles are refused.
 */
using MelviRix.Data.Core;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;
using Wrapper = MelviRix.ReportWrapper.ReportWrapper;

namespace MelviRix.Report.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class ReportRuleTests
    {
        /// <summary>
        /// Because Setup's second argument is 1, PreMakeReport takes display group 1 with its
        /// cursors 4 and 9. Its waves are filtered to those that are non-null, in use and matched
        /// by a tag. Channel 9 has no tag and channel 2 is unused, so channels 3 and 1 remain, as
        /// indices 2 and 0, in wave order.
        /// </summary>
        [Fact]
        public void PreMakeReportKeepsUsedWavesWithTagsAndTakesCursorsOfGroupNo()
        {
            ReportSetting setting = TestReport.Setting(TestReport.NewFolder());
            MonitorGroupData group = setting.MonitorGroupDatas[0];
            WaveSetting[] waves = group.DisplaySetting.groups[0].waves;
            group.DisplaySetting.groups = new[]
            {
                group.DisplaySetting.groups[0],
                new GroupSetting { cursorA = 4, cursorB = 9, waves = new[] { waves[2], null, new WaveSetting { use = true, logicalChNo = 9 }, new WaveSetting { use = false, logicalChNo = 2 }, waves[0] } }
            };
            LVRTReportMaker maker = new LVRTReportMaker();
            maker.Setup(setting, 1);

            Assert.Equal(ReportErrorCode.None, maker.PreMakeReport());
            maker.CloseMaker();

            Assert.Equal(new[] { 2, 0 }, group.Channels.Select(c => c.ChannelIndex));
            Assert.Equal(new[] { "Temperature", "Voltage" }, group.Channels.Select(c => c.Tag.name));
            Assert.Same(waves[0], group.Channels[1].Wave);
            Assert.Equal(4, group.CursorA);
            Assert.Equal(9, group.CursorB);
            // Group 1 is marked unused in TestReport.Setting, so it gets no channels.
            Assert.Empty(setting.MonitorGroupDatas[1].Channels);
        }

        [Fact]
        public void UnusedGroupGetsEmptyKeys()
        {
            string folder = TestReport.NewFolder();
            TestReport.Make(new ReportMaker(), TestReport.Setting(folder), null);

            // Unused group 1 still writes its interval as an empty string and its tables as empty
            // arrays, but its cursor keys are omitted. The Client item was built with false, so it
            // writes no key even though it has content.
            JObject data = TestReport.Data(folder);
            Assert.Equal("", (string)data["SamplingInterval1"]);
            Assert.Empty((JArray)data["MeasurementGroupSetting1"]);
            Assert.Empty((JArray)data["CursorValue1"]);
            Assert.Empty((JArray)data["Statistics1"]);
            Assert.Null(data["CursorValue1-CursorA"]);
            Assert.Null(data["Client"]);
        }

        [Fact]
        public void ChannelRowsPackColourAndLabelWithChannelConvertor()
        {
            TagInfo tag = new TestDataProvider().Tags[0];
            // With ChannelNoConvertor set to null the number prints bare as "1", yet the maker's
            // rows below read "CH001".
            TagInfoUtility.ChannelNoConvertor = null;
            Assert.Equal("1", tag.GetTagDisplayTitle(LabelMode.ChannelNo));

            string folder = TestReport.NewFolder();
            ReportSetting setting = TestReport.Setting(folder);
            setting.MonitorGroupDatas[0].DisplaySetting.labelMode = LabelMode.ChannelNo;
            TestReport.Make(new PowerReportMaker(), setting);

            JArray rows = (JArray)TestReport.Data(folder)["MeasurementGroupSetting0"];
            Assert.Equal("CH001", (string)rows[0][0]);
            // Colours pack with red in the low byte. RGB 0x12, 0x34, 0x56 becomes 0x563412, and
            // Color.Red becomes 0x0000FF.
            Assert.Equal(0x563412, (int)rows[0][1]);
            Assert.Equal(0x0000FF, (int)rows[1][1]);
            Assert.Equal("Voltage", tag.GetTagDisplayTitle(LabelMode.TagName));
            // The channel number pads to three digits but is never cut, so 1000 prints as
            // "CH1000".
            Assert.Equal("CH1000 Voltage", TagInfoUtility.GetTagDisplayTitle(new TagInfo { name = "Voltage", channelInfo = new ChannelInfo { no = 1000 } }, LabelMode.ChannelNoAndTagName));
        }

        /// <summary>
        /// Cursors 2 and 7 read voltage 1520 and 1570. With dimensionAutoConvert the values take a
        /// metric prefix, 1.52 kV, while the difference stays "50.00". Temperature, row 2, reads
        /// 26.0 at position 2 but carries Burnout status at 7, so its B cell is "Burnout" and its
        /// difference is one space.
        /// </summary>
        [Theory]
        [InlineData(false, "1520.00", "1570.00", "50.00")]
        [InlineData(true, "1.52 kV", "1.57 kV", "50.00")]
        public void CursorRowsShowValuesAndFaultyStatus(bool autoConvert, string valueA, string valueB, string difference)
        {
            string folder = TestReport.NewFolder();
            ReportSetting setting = TestReport.Setting(folder);
            setting.MonitorGroupDatas[0].DisplaySetting.dimensionAutoConvert = autoConvert;
            TestReport.Make(new ReportMaker(), setting, null);

            JArray rows = (JArray)TestReport.Data(folder)["CursorValue0"];
            Assert.Equal(new[] { "CH001 Voltage", valueA, valueB, difference }, rows[0].Select(v => (string)v));
            Assert.Equal(new[] { "CH003 Temperature", "26.0", "Burnout", " " }, rows[2].Select(v => (string)v));
        }

        /// <summary>
        /// decimalPoint counts the digits after the point of the scaled value, so 0.0025 A with 1
        /// digit is "2.5 mA". unitPower applies the prefix that many times: 2,000,000 m² divided by
        /// 1000² is "2.0 km²". Zero takes no prefix. Overflow status prints "+Over" whatever the
        /// value.
        /// </summary>
        [Theory]
        [InlineData(1520, 2, "V", 1, "1.52 kV")]
        [InlineData(0.0025, 1, "A", 1, "2.5 mA")]
        [InlineData(2000000, 1, "m²", 2, "2.0 km²")]
        [InlineData(0, 2, "V", 1, "0.00 V")]
        public void AutoConvertScalesToMetricPrefix(double value, int decimalPoint, string unit, int unitPower, string text)
        {
            Assert.Equal(text, DataHelper.ConvertValueToString(value, DataStatus.Normal, decimalPoint, unit, unitPower));
            Assert.Equal("+Over", DataHelper.ConvertValueToString(value, DataStatus.Overflow, decimalPoint, unit, unitPower));
        }

        /// <summary>
        /// 60 s gives "1min", 90 s stays "90s", and 0.1 s gives "100ms".
        /// </summary>
        [Theory]
        [InlineData(0.1, "100ms")]
        [InlineData(1, "1s")]
        [InlineData(90, "90s")]
        [InlineData(60, "1min")]
        public void IntervalText(double seconds, string text)
        {
            Assert.Equal(text, DataUtility.GetIntervalStr(seconds));
        }

        /// <summary>
        /// Mode 0 prints absolute date and time. RelativeTimeMode prints position × interval:
        /// statistic cursor A at position 2 is 0.2 s, and the CH001 alarm's off position 8 is 0.8
        /// s.
        /// </summary>
        [Theory]
        [InlineData(0, "2026/12/01 09:30:00.200", "2026/12/01 09:30:00.800")]
        [InlineData(DataUtility.RelativeTimeMode, "00:00:00.200", "00:00:00.800")]
        public void TimeModeGivesAbsoluteOrElapsedTime(int timeMode, string statisticTimeA, string alarmOffTime)
        {
            string folder = TestReport.NewFolder();
            TestReport.Make(new LVRTReportMaker(), TestReport.Setting(folder), timeMode: timeMode);

            JObject data = TestReport.Data(folder);
            Assert.Equal(statisticTimeA, (string)data["Statistics0-TimeA"]);
            Assert.Equal(alarmOffTime, (string)data["AlarmList"][1][4]);
            // The date argument does not affect the relative result: 36615 × 0.1 = 3661.5 s, which
            // is 1 h 1 min 1.5 s.
            Assert.Equal("01:01:01.500", DataUtility.GetDateTimeStr(DateTime.Now, 36615, 0.1, DataUtility.RelativeTimeMode));
        }

        [Theory]
        [InlineData(typeof(ReportMaker), null)]
        [InlineData(typeof(LVRTReportMaker), "report.docx")]
        public void CursorTimeDifferenceKeepsDaysAndSign(Type makerType, string fileName)
        {
            // Cursor B lies five samples of 5 h 0.25 s before cursor A.
            string folder = TestReport.NewFolder();
            // Cursor A at 7 and B at 2 give −5 × 18000.25 = −90001.25 s, printed as "-25:00:01
            // 250". Hours run past 24 and the sign leads. Both maker types, saving by both paths,
            // give the same text.
            ReportSetting setting = TestReport.Setting(folder, new TestDataProvider { Interval = 18000.25 });
            setting.MonitorGroupDatas[0].DisplaySetting.groups[0].cursorA = 7;
            setting.MonitorGroupDatas[0].DisplaySetting.groups[0].cursorB = 2;
            TestReport.Make(Activator.CreateInstance(makerType), setting, fileName);

            Assert.Equal("-25:00:01 250", (string)TestReport.Data(folder)["CursorValue0-Time Difference"]);
        }

        [Fact]
        public void NoGroupListAndNoStatisticsWritesNoStatistics()
        {
            LVRTReportMaker maker = new LVRTReportMaker();
            maker.Setup(new ReportSetting { MonitorGroupDatas = null }, 0);
            // A null group list still lets PreMakeReport succeed. A null statistics list then adds
            // no keys, so the report object stays empty.
            Assert.Equal(ReportErrorCode.None, maker.PreMakeReport());

            maker.MakeDataStatisticData(null, LabelMode.ChannelNo, 0);
            maker.CloseMaker();

            Assert.Empty(maker.GetReportObj());
        }

        [Fact]
        public void StatisticRowsAndAlarmRows()
        {
            string folder = TestReport.NewFolder();
            TestReport.Make(new PowerReportMaker(), TestReport.Setting(folder));

            JObject data = TestReport.Data(folder);
            // The columns are name, Min, Max, Average, a fifth cell equal here to Max − Min
            // (50.00), and RMS. The invalid temperature result prints "-" in every value cell.
            Assert.Equal(new[] { "CH001 Voltage", "1520.00", "1570.00", "1545.00", "50.00", "1545.50" }, data["Statistics0"][0].Select(v => (string)v));
            Assert.Equal(new[] { "CH003 Temperature", "-", "-", "-", "-", "-" }, data["Statistics0"][1].Select(v => (string)v));
            // This comes from the result's StartTime and EndTime, 0.2 s to 0.7 s, a 0.5 s gap.
            Assert.Equal("00:00:00 500", (string)data["Statistics0-Time Difference"]);
            // Alarm rows are name, type, level, on time and off time. Alarms() adds the CH001
            // alarm first, yet the CH002 alarm, which came on earlier, is row 0, so the set's
            // order decides the rows.
            Assert.Equal(new[] { "CH002 Current", "Low", "1", "2026/12/01 09:30:00.100", "2026/12/01 09:30:00.300" }, data["AlarmList"][0].Select(v => (string)v));
            Assert.Equal("CH001 Voltage", (string)data["AlarmList"][1][0]);
        }

        [Fact]
        public void EngineFillsArrayRowsAndPictureAndRefusesUnknownHandle()
        {
            string folder = TestReport.NewFolder();
            string dataFile = Path.Combine(folder, "data.json");
            File.WriteAllText(dataFile, "{ \"Report\": { \"AlarmList\": [[\"CH001\", \"High\"], [\"CH002\"]], \"Trend\": \"trend.png\", \"ReportNo\": \"R-7\" } }");

            Assert.True(Wrapper.RTInitialize(false));
            Assert.True(Wrapper.RTSetDataFile(dataFile));
            // RTOpen takes the template, the name of the data file's top-level object, and the
            // folder holding trend.png with a trailing backslash.
            IntPtr handle = Wrapper.RTOpen(Path.Combine(TestReport.Templates, "Report.docx"), "Report", folder + "\\");
            Assert.True(Wrapper.RTReplace(handle, true));
            Assert.True(Wrapper.RTUpdateFields(handle));
            Assert.True(Wrapper.RTSaveAsDoc(handle, Path.Combine(folder, "out.docx")));
            Wrapper.RTClose(handle);

            // A handle after RTClose, IntPtr.Zero and −1 are all refused with false. A PNG is
            // refused as a data file. A missing template throws instead.
            Assert.False(Wrapper.RTUpdateFields(handle));
            Assert.False(Wrapper.RTReplace(IntPtr.Zero, true));
            Assert.False(Wrapper.RTSaveAsDoc(new IntPtr(-1), Path.Combine(folder, "none.docx")));
            Assert.False(Wrapper.RTSetDataFile(Path.Combine(folder, "trend.png")));
            Assert.Throws<FileNotFoundException>(() => Wrapper.RTOpen(Path.Combine(folder, "missing.docx"), "Report", folder + "\\"));
            Wrapper.RTFinialize();

            string document = TestReport.DocumentXml(Path.Combine(folder, "out.docx"));
            // The short second AlarmList row still becomes cells, the ReportNo value is written,
            // and no "{" remains in the document XML.
            Assert.Contains("<w:t xml:space=\"preserve\">CH002</w:t>", document);
            Assert.Contains("R-7", document);
            Assert.Contains("a:blip", document);
            Assert.DoesNotContain("{", document);
        }
    }
}

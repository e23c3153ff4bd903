/*
 * Drives each report maker through a full build with TestReport.Make and checks two outputs: the
 * JSON data file left in the resource folder, and the Word document saved either in that folder or
 * at the maker's fixed output path. Two tests cover failure codes, one for an output file locked
 * by another stream and one for a template path that does not exist. The last test uses
 * ReportInfoItem on its own to show how it numbers, refuses and removes content entries under a
 * static cap.
 */
using MelviRix.Data.Core;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace MelviRix.Report.Tests
{
    /// <summary>
    /// One test a job.
    /// </summary>
    public class ReportMakerTests
    {
        /// <summary>
        /// A null file name makes TestReport.Make call PostMakeReport() with no arguments, which
        /// saves to reporttmp.docx in the Personal folder, while report.json still lands in the
        /// resource folder.
        /// </summary>
        [Fact]
        public void ReportMakerWritesEveryFieldAndSavesInDocuments()
        {
            string folder = TestReport.NewFolder();
            // Deleting the file first means the final DocumentXml check can only pass on a
            // document written by this run.
            File.Delete(ReportMaker.ReportOutputFilePath);

            Assert.Equal(ReportErrorCode.None, TestReport.Make(new ReportMaker(), TestReport.Setting(folder), null));

            JObject data = TestReport.Data(folder);
            Assert.Equal("Grid test", (string)data["ProjectName"]);
            Assert.Equal("2026/12/01 09:30:00", (string)data["StartTime"]);
            Assert.Equal("2026/12/01 09:30:01", (string)data["StopTime"]);
            Assert.NotNull(data["CreateTime"]);
            Assert.Equal("trend.png", (string)data["Trend"]);
            Assert.Equal("100ms", (string)data["SamplingInterval0"]);
            Assert.Equal("CH001 Voltage", (string)data["MeasurementGroupSetting0"][0][0]);
            // With cursors 2 and 7 at 0.1 s a sample, the cursor difference is 5 samples and
            // cursor B sits at StartTime + 0.7 s. The 0.5 s gap is written as
            // hours:minutes:seconds with the milliseconds after a space.
            Assert.Equal("5", (string)data["CursorValue0-Cursor Difference"]);
            Assert.Equal("2026/12/01 09:30:00.700", (string)data["CursorValue0-TimeB"]);
            Assert.Equal("00:00:00 500", (string)data["CursorValue0-Time Difference"]);
            // The voltage at position 2 is 1500 + 10 × 2 = 1520, printed with the tag's two
            // decimals.
            Assert.Equal("1520.00", (string)data["CursorValue0"][0][1]);
            Assert.Equal("2", (string)data["Statistics0-CursorA"]);
            Assert.Equal("1545.00", (string)data["Statistics0"][0][3]);
            Assert.Equal(2, ((JArray)data["AlarmList"]).Count);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "reporttmp.docx"), ReportMaker.ReportOutputFilePath);
            Assert.Contains("1520.00", TestReport.DocumentXml(ReportMaker.ReportOutputFilePath));
        }

        /// <summary>
        /// LVRTReportMaker appends the unit in parentheses to each label. Temperature has an empty
        /// unit, so it gets none. The "a:blip" check shows the trend image was embedded.
        /// </summary>
        [Fact]
        public void LVRTReportMakerNamesChannelsWithUnitAndSavesInFolder()
        {
            string folder = TestReport.NewFolder();

            Assert.Equal(ReportErrorCode.None, TestReport.Make(new LVRTReportMaker(), TestReport.Setting(folder)));

            JObject data = TestReport.Data(folder);
            Assert.Equal("CH001 Voltage(V)", (string)data["CursorValue0"][0][0]);
            Assert.Equal("CH003 Temperature", (string)data["Statistics0"][1][0]);
            string document = TestReport.DocumentXml(Path.Combine(folder, "report.docx"));
            Assert.Contains("CH001 Voltage(V)", document);
            Assert.Contains("Grid test", document);
            Assert.Contains("a:blip", document);
        }

        /// <summary>
        /// Calling PreMakeReport again on the same maker gives a fresh report object. A null list
        /// passed to MakeNormalListData then leaves both Statistics keys as empty arrays.
        /// </summary>
        [Fact]
        public void PowerReportMakerSavesInFolderAndNormalListLeavesEmptyStatistics()
        {
            string folder = TestReport.NewFolder();
            PowerReportMaker maker = new PowerReportMaker();

            Assert.Equal(ReportErrorCode.None, TestReport.Make(maker, TestReport.Setting(folder)));
            Assert.Contains("1545.00", TestReport.DocumentXml(Path.Combine(folder, "report.docx")));

            maker.PreMakeReport();
            maker.MakeNormalListData(null, LabelMode.ChannelNoAndTagName, 0);
            Assert.Empty((JArray)maker.GetReportObj()["Statistics0"]);
            Assert.Empty((JArray)maker.GetReportObj()["Statistics1"]);
        }

        [Fact]
        public void OutputFileHeldOpenGivesReportFileOccupied()
        {
            string folder = TestReport.NewFolder();
            // FileShare.None keeps the target locked for the whole using block, so PostMakeReport
            // cannot write it and returns ReportFileOccupied.
            using (new FileStream(Path.Combine(folder, "report.docx"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Equal(ReportErrorCode.ReportFileOccupied, TestReport.Make(new PowerReportMaker(), TestReport.Setting(folder)));
            }
        }

        [Fact]
        public void MissingTemplateGivesMakeReportFailedAndLogsTemplateError()
        {
            string folder = TestReport.NewFolder();
            ReportSetting setting = TestReport.Setting(folder);
            setting.ReportTemplateFilePath = Path.Combine(folder, "missing.docx");
            // The log sits beside the test binaries. Deleting it first makes the Contains check
            // see only this run's entries.
            string log = Path.Combine(AppContext.BaseDirectory, "MelviRix.log");
            File.Delete(log);

            Assert.Equal(ReportErrorCode.MakeReportFailed, TestReport.Make(new LVRTReportMaker(), setting));

            Assert.Contains("Error The report template file could not be opened", File.ReadAllText(log));
            // A failed build leaves no report.docx behind.
            Assert.False(File.Exists(Path.Combine(folder, "report.docx")));
        }

        [Fact]
        public void ReportInfoItemKeepsItsContentList()
        {
            ReportInfoItem item = new ReportInfoItem("IDS_Tester", "Tester");
            string changed = null;
            item.PropertyChanged += (sender, e) => changed = e.PropertyName;
            // The second constructor argument is the default content. Called with no argument,
            // AddContentItem gives "Tester", then "Tester001" and "Tester002". The empty string
            // and the duplicate "Tester001" are dropped.
            item.AddContentItem();
            item.AddContentItem();
            item.AddContentItem();
            item.AddContentItem("");
            item.AddContentItem("Tester001");
            Assert.Equal(new[] { "Tester", "Tester001", "Tester002" }, item.ContentItems.Select(c => c.Content));

            // Removing "Tester001" frees that number. The next no-argument add reuses it and
            // appends it at the end of the list.
            item.RemoveContentItem(item.ContentItems[1]);
            item.AddContentItem();
            Assert.Equal(new[] { "Tester", "Tester002", "Tester001" }, item.ContentItems.Select(c => c.Content));

            // MaxContentNum is static, so it is restored in finally. With the cap at 3 and three
            // entries already present, both adds are refused.
            int cap = ReportInfoItem.MaxContentNum;
            ReportInfoItem.MaxContentNum = 3;
            try
            {
                item.AddContentItem("J. Smith");
                item.AddContentItem();
            }
            finally
            {
                ReportInfoItem.MaxContentNum = cap;
            }
            Assert.Equal(3, item.ContentItems.Count);

            item.Used = false;
            Assert.Equal("Used", changed);
        }
    }
}

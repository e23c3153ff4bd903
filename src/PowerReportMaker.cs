/*
 * Builds a report document from monitor-group data by collecting values into a JSON tree, then
 * handing a saved copy of that tree to the ReportWrapper routines, which fill a template and save
 * the result. The calls must come in order. Setup stores the group index and settings, and
 * PreMakeReport starts the wrapper and creates the root object with its single "Report" child. The
 * Make methods add keys to that child, and a PostMakeReport overload writes the JSON file, fills
 * and saves the document, releases the wrapper and opens the output. Keys carry the monitor group
 * number as a suffix, such as "Statistics3", so several groups share one flat object.
 */
using Newtonsoft.Json.Linq;
using MelviRix.Data.Core;
using MelviRix.Device;
using MelviRix.Log;
using MelviRix.ReportWrapper;
using MelviRix.WPF.Controls.Monitor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MelviRix.Report
{
    /// <summary>
    /// 报表介质
    /// </summary>
    public class PowerReportMaker
    {
        /// <summary>
        /// Handle of the opened template; ReplaceDoc sets it, and the PostMakeReport overloads
        /// update, save and close it in the same run.
        /// </summary>
        private IntPtr reportHandler = IntPtr.Zero;
        /// <summary>
        /// Name of the single child under the JSON root, and also the key passed to RTOpen, so the
        /// two must match.
        /// </summary>
        private readonly string reportJasonKey = "Report";
        /// <summary>
        /// Written into the settings' ResourceDictionary folder and replaced on every run.
        /// </summary>
        private readonly string reportDataFileName = "report.json";

        /// <summary>
        /// Index into DisplaySetting.groups that PreMakeReport uses for every used monitor group.
        /// </summary>
        private int groupNo;
        private ReportSetting setting;
        /// <summary>
        /// ResourceDictionary with a trailing backslash, passed to RTOpen.
        /// </summary>
        private string resourcePath;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PowerReportMaker()
        {
        }

        /// <summary>
        /// Points to reporttmp.docx in the user's Personal folder, the same name the two-argument
        /// PostMakeReport falls back to.
        /// </summary>
        public static readonly string ReportOutputFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "reporttmp.docx");

        /// <summary>
        /// Must run before PreMakeReport and the other methods, since they read setting and
        /// groupNo; a backslash is appended to ResourceDictionary, so Res becomes Res\.
        /// </summary>
        public void Setup(ReportSetting reportSetting, int groupNo)
        {
            this.groupNo = groupNo;
            setting = reportSetting;
            resourcePath = reportSetting.ResourceDictionary + "\\";
        }


        /// <summary>
        /// root holds obj under the "Report" key. PreMakeReport rebuilds both, and they stay null
        /// before it runs, so the Make methods fail if they are called first.
        /// </summary>
        private JObject root;
        private JObject obj;

        #region create report and gnerate jsonfile

        /// <summary>
        /// Returns the shared "Report" object so callers can add their own keys; it is null until
        /// PreMakeReport runs.
        /// </summary>
        public JObject GetReportObj()
        {
            return obj;
        }

        /// <summary>
        /// 生成报表
        /// </summary>
        /// <returns>错误码</returns>
        public ReportErrorCode PreMakeReport()
        {
            // The JSON objects are created even when initialization fails, so later Make calls
            // still find an object; only the channel gathering is skipped, and the result is then
            // MakeReportFailed.
            bool result = ReportWrapper.ReportWrapper.RTInitialize(false);

            root = new JObject();
            obj = new JObject();
            root[reportJasonKey] = obj;

            if (result && setting != null && setting.MonitorGroupDatas != null)
            {
                for (int i = 0; i < setting.MonitorGroupDatas.Count; i++)
                {
                    MonitorGroupData mgd = setting.MonitorGroupDatas[i];
                    if (mgd.Used)
                    {
                        // Each used group needs a DisplaySetting with an entry at groupNo; its
                        // cursor positions are copied onto the group for MakeCurosrData.
                        GroupSetting gs = mgd.DisplaySetting.groups[groupNo];
                        mgd.CursorA = gs.cursorA;
                        mgd.CursorB = gs.cursorB;
                        for (int j = 0; j < gs.waves.Length; j++)
                        {
                            WaveSetting ws = gs.waves[j];
                            // Only enabled waves whose logical channel number matches a provider
                            // tag become channels. Channels is appended to and never cleared here,
                            // so a second call adds the same channels again.
                            if (ws != null && ws.use)
                            {
                                int index = -1;
                                TagInfo tagInfo = GetProviderTag(mgd.Provider, ws.logicalChNo, out index);
                                if (tagInfo != null)
                                {
                                    // ChannelIndex is the tag's position in the provider, which
                                    // GetData later takes as its channel argument.
                                    mgd.Channels.Add(new SChannelSetting { ChannelIndex = index, Tag = tagInfo, Wave = ws });
                                }
                            }
                        }
                    }
                }
            }

            if (!result)
            {
                return ReportErrorCode.MakeReportFailed;
            }

            return ReportErrorCode.None;
        }

        /// <summary>
        /// Adds one key per used info item, named by its InnerName with every "IDS_" removed, so
        /// IDS_Title gives Title; null or empty content becomes an empty string. The start, stop
        /// and creation times go under fixed keys, and the creation time is taken at the moment of
        /// the call.
        /// </summary>
        public void MakeReportInfoData()
        {
            for (global::System.Int32 i = 0; i < setting.ReportInfoItems.Count; ++i)
            {
                if (setting.ReportInfoItems[i].Used)
                {
                    obj[setting.ReportInfoItems[i].InnerName.Replace("IDS_", "")] =
                        FormatStringForReport(setting.ReportInfoItems[i].SelectedContent);
                }
            }

            obj["StartTime"]
                = DataUtility.GetDateTimeStr(setting.StartTime);
            obj["StopTime"]
                = DataUtility.GetDateTimeStr(setting.EndTime);
            obj["CreateTime"]
                = DataUtility.GetDateTimeStr(DateTime.Now);
        }

        /// <summary>
        /// Stores the trend image file name under "Trend" exactly as given.
        /// </summary>
        public void MakeReportTrendImageData(string trendImageFileName)
        {
            obj["Trend"] = trendImageFileName;
        }
        /// <summary>
        /// Adds "SamplingInterval{no}" and "MeasurementGroupSetting{no}" for every monitor group,
        /// used or not, so the template always finds both keys; an unused group gets an empty
        /// interval string. Each channel row is a two-item array of display title and packed
        /// colour.
        /// </summary>
        public void MakeReportChannelSettingData()
        {
            if (setting.MonitorGroupDatas != null)
            {
                for (Int32 i = 0; i < setting.MonitorGroupDatas.Count; ++i)
                {
                    MonitorGroupData mgd = setting.MonitorGroupDatas[i];

                    String interval = "";
                    if (mgd.Used)
                    {
                        interval = DataUtility.GetIntervalStr(mgd.Interval);
                    }
                    obj["SamplingInterval"
                        + mgd.MonitorGroupNo.ToString()] = interval;

                    JArray MeasurementGroupSetting = new JArray();
                    obj["MeasurementGroupSetting"
                        + mgd.MonitorGroupNo.ToString()] = MeasurementGroupSetting;
                    for (int j = 0; j < mgd.Channels.Count; ++j)
                    {
                        SChannelSetting cs = mgd.Channels[j];

                        JArray channelInfo = new JArray();

                        // The converter is a static on TagInfoUtility; it is set again for each
                        // channel and stays in place after this method returns.
                        TagInfoUtility.ChannelNoConvertor =
                            new ChannelNoConvertHandler((tag) =>
                            {
                                return ChannelNoHelper.Convert((UInt32)tag.channelInfo.no);
                            });

                        String strCh = TagInfoUtility.GetTagDisplayTitle(cs.Tag, mgd.DisplaySetting.labelMode );

                        channelInfo.Add(strCh);

                        // Packs the colour as B, G, R bytes from high to low, so R=0x12, G=0x34,
                        // B=0x56 gives 0x563412.
                        Int32 color = cs.Wave.color.B;
                        color <<= 8;
                        color += cs.Wave.color.G;
                        color <<= 8;
                        color += cs.Wave.color.R;

                        channelInfo.Add(color);

                        MeasurementGroupSetting.Add(channelInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Every group gets a "CursorValue{no}" array. When makeCursor is set and the group is
        /// used, the method adds both cursor positions, their difference B minus A (100 and 250
        /// give "150") and the provider times at both positions. Each row holds the title, the
        /// value at A, the value at B and the difference. A used group needs a Provider and a
        /// DisplaySetting here.
        /// </summary>
        public void MakeCurosrData(Boolean makeCursor)
        {
            if (setting.MonitorGroupDatas != null)
            {
                for (Int32 i = 0; i < setting.MonitorGroupDatas.Count; ++i)
                {
                    MonitorGroupData mgd = setting.MonitorGroupDatas[i];
                    JArray cursorValueArray = new JArray();
                    obj["CursorValue"
                        + mgd.MonitorGroupNo.ToString()] = cursorValueArray;

                    if (makeCursor && mgd.Used)
                    {
                        obj[string.Format("CursorValue{0}-Cursor{1}"
                            , mgd.MonitorGroupNo
                            , "A")] = mgd.CursorA.ToString();
                        obj[string.Format("CursorValue{0}-Cursor{1}"
                            , mgd.MonitorGroupNo
                            , "B")] = mgd.CursorB.ToString();
                        obj[string.Format("CursorValue{0}-Cursor Difference"
                            , mgd.MonitorGroupNo)] = (mgd.CursorB - mgd.CursorA).ToString();

                        DateTime dateTimeA = default(DateTime);
                        DateTime dateTimeB = default(DateTime);

                        // GetTime turns each cursor position into a timestamp; both variables
                        // start from default(DateTime).
                        mgd.Provider.GetTime(mgd.CursorA, ref dateTimeA);
                        mgd.Provider.GetTime(mgd.CursorB, ref dateTimeB);

                        obj[string.Format("CursorValue{0}-Time{1}"
                            , mgd.MonitorGroupNo
                            , "A")] = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", dateTimeA);
                        obj[string.Format("CursorValue{0}-Time{1}"
                            , mgd.MonitorGroupNo
                            , "B")] = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", dateTimeB);
                        // The hours count whole days too, a negative span keeps its sign, and
                        // milliseconds are appended after a space, e.g. 1.5 s gives "00:00:01 500".
                        obj[string.Format("CursorValue{0}-Time Difference"
                            , mgd.MonitorGroupNo)] = DataUtility.GetTimeSpanStr(dateTimeB - dateTimeA);

                        for (Int32 j = 0; j < mgd.Channels.Count; ++j)
                        {
                            // Cursors still at -1 add no rows, so the group's array stays empty.
                            if (mgd.CursorA >= 0 && mgd.CursorB >= 0)
                            {
                                SChannelSetting cs = mgd.Channels[j];

                                JArray cursorValueData = new JArray();

                                cursorValueData.Add(TagInfoUtility.GetTagDisplayTitle(cs.Tag, mgd.DisplaySetting.labelMode));

                                Double valueA = 0;
                                Double valueB = 0;
                                Double difV = 0;

                                UInt16 statusA = 0;
                                UInt16 statusB = 0;
                                mgd.Provider.GetData(cs.ChannelIndex, mgd.CursorA, ref valueA, ref statusA);
                                mgd.Provider.GetData(cs.ChannelIndex, mgd.CursorB, ref valueB, ref statusB);
                                // The data status is the high byte of the 16-bit status word, so
                                // 0x0305 gives status 3.
                                DataStatus dataStatusA = (DataStatus)(Byte)(statusA >> 8);
                                DataStatus dataStatusB = (DataStatus)(Byte)(statusB >> 8);

                                difV = valueB - valueA;

                                // Without automatic dimension conversion, a value is printed with
                                // the tag's decimal places (3.14159 with decimalPoint 2 gives
                                // "3.14"), and a non-OK status prints its label instead. With
                                // conversion, DataHelper formats the value, status and unit
                                // together.
                                if (!mgd.DisplaySetting.dimensionAutoConvert)
                                {
                                    if (dataStatusA == DataStatus.OK)
                                    {
                                        String strV = string.Format("F{0}", cs.Tag.decimalPoint);
                                        cursorValueData.Add(valueA.ToString(strV));
                                    }
                                    else
                                    {
                                        cursorValueData.Add(DataStatusHelper.GetStatusLabel(dataStatusA));
                                    }

                                    if (dataStatusB == DataStatus.OK)
                                    {
                                        String strV = string.Format("F{0}", cs.Tag.decimalPoint);
                                        cursorValueData.Add(valueB.ToString(strV));
                                    }
                                    else
                                    {
                                        cursorValueData.Add(DataStatusHelper.GetStatusLabel(dataStatusB));
                                    }
                                }
                                else
                                {
                                    cursorValueData.Add(
                                        DataHelper.ConvertValueToString(valueA, dataStatusA,
                                            cs.Tag.decimalPoint, cs.Tag.channelInfo.unit, 1));
                                    cursorValueData.Add(
                                        DataHelper.ConvertValueToString(valueB, dataStatusB,
                                            cs.Tag.decimalPoint, cs.Tag.channelInfo.unit, 1));
                                }

                                // The difference is printed only when both statuses are zero;
                                // otherwise a single space keeps the row at four items.
                                if (dataStatusA == 0 && dataStatusB == 0)
                                {
                                    String strV = string.Format("F{0}", cs.Tag.decimalPoint);
                                    cursorValueData.Add(difV.ToString(strV));
                                }
                                else
                                {
                                    cursorValueData.Add(" ");
                                }

                                cursorValueArray.Add(cursorValueData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With results given, the method sets each group's "Statistics{no}" key. For a used group
        /// with a matching StatisticResult (the first one found by group number), it also adds the
        /// cursor, time and difference keys. Without results, every group gets an empty array so
        /// the template still finds the key. The time strings depend on timeMode through
        /// DataUtility.
        /// </summary>
        public void MakeDataStatisticData(List<StatisticResult> statisticResults,
            LabelMode labelMode, int timeMode)
        {
            if (statisticResults != null && setting.MonitorGroupDatas != null)
            {
                for (Int32 i = 0; i < setting.MonitorGroupDatas.Count; ++i)
                {
                    MonitorGroupData mgd = setting.MonitorGroupDatas[i];
                    JArray statisticsArray = new JArray();
                    obj["Statistics"
                        + mgd.MonitorGroupNo.ToString()] = statisticsArray;

                    if (mgd.Used)
                    {
                        StatisticResult sr = statisticResults.Find((s) =>
                            {
                                return s.MonitorGroupNo == mgd.MonitorGroupNo;
                            }
                        );

                        if (sr != null)
                        {
                            obj[string.Format("Statistics{0}-Cursor{1}"
                                , sr.MonitorGroupNo
                                , "A")] = sr.CursorA.ToString();
                            obj[string.Format("Statistics{0}-Cursor{1}"
                                , sr.MonitorGroupNo
                                , "B")] = sr.CursorB.ToString();
                            obj[string.Format("Statistics{0}-Cursor Difference"
                                , sr.MonitorGroupNo)] = (sr.CursorB - sr.CursorA).ToString();

                            // The times combine the result's start or end time with each cursor
                            // position and the interval; the time difference is end minus start.
                            obj[string.Format("Statistics{0}-Time{1}"
                                , sr.MonitorGroupNo
                                , "A")] = DataUtility.GetDateTimeStr(sr.StartTime, sr.CursorA, sr.Interval, timeMode);
                            obj[string.Format("Statistics{0}-Time{1}"
                                , sr.MonitorGroupNo
                                , "B")] = DataUtility.GetDateTimeStr(sr.EndTime, sr.CursorB, sr.Interval, timeMode);
                            obj[string.Format("Statistics{0}-Time Difference"
                                , sr.MonitorGroupNo)] = DataUtility.GetTimeSpanStr(sr.EndTime - sr.StartTime);

                            // This new array replaces the one set above under the same key, and
                            // the rows go into it.
                            JArray statistics = new JArray();
                            obj["Statistics"
                                + mgd.MonitorGroupNo.ToString()] = statistics;
                            for (Int32 j = 0; j < sr.StatisticList.Count; ++j)
                            {
                                SChannelStatisticResult result = sr.StatisticList[j];

                                JArray resultArray = new JArray();

                                resultArray.Add(TagInfoUtility.GetTagDisplayTitle(result.TagInfo, mgd.DisplaySetting.labelMode));

                                // A row is the title, then minimum, maximum, average, peak-to-peak
                                // (max minus min) and RMS; min 1.5 and max 4.0 with one decimal
                                // give "2.5" for the span. An invalid result shows "-" in all five
                                // places.
                                if (result.Valid)
                                {
                                    String strFormat = string.Format("F{0}", result.TagInfo.decimalPoint);

                                    resultArray.Add(result.Min.ToString(strFormat));
                                    resultArray.Add(result.Max.ToString(strFormat));
                                    resultArray.Add(result.Average.ToString(strFormat));
                                    resultArray.Add((result.Max - result.Min).ToString(strFormat));
                                    resultArray.Add(result.RMS.ToString(strFormat));
                                }
                                else
                                {
                                    resultArray.Add("-");
                                    resultArray.Add("-");
                                    resultArray.Add("-");
                                    resultArray.Add("-");
                                    resultArray.Add("-");

                                }

                                statistics.Add(resultArray);
                            }
                        }
                    }
                }
            }
            else
            {
                if (setting.MonitorGroupDatas != null)
                {
                    for (int i = 0, len = setting.MonitorGroupDatas.Count; i < len; ++i)
                    {
                        JArray statisticsArray = new JArray();
                        int mgno = setting.MonitorGroupDatas[i].MonitorGroupNo;
                        obj["Statistics"
                            + mgno.ToString()] = statisticsArray;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when no results are given, and then sets an empty "Statistics{no}" array for
        /// every group; with results it adds nothing.
        /// </summary>
        public void MakeNormalListData(List<StatisticResult> statisticResults,
                LabelMode labelMode, int timeMode)
        {
            if (statisticResults == null && setting.MonitorGroupDatas != null)
            {
                for (int i = 0, len = setting.MonitorGroupDatas.Count; i < len; ++i)
                {
                    JArray statisticsArray = new JArray();
                    int mgno = setting.MonitorGroupDatas[i].MonitorGroupNo;
                    obj["Statistics"
                        + mgno.ToString()] = statisticsArray;
                }
            }
        }

        /// <summary>
        /// Writes "AlarmList" as one five-item row per alarm (channel label, type, level, on time,
        /// off time) in the set's sort order. alarms must not be null, and ElementAt walks the set
        /// from its start for each index.
        /// </summary>
        public void MakeAlarmData(SortedSet<AlarmInfo> alarms,
            LabelMode labelMode, Int32 timeMode)
        {
            JArray alarmListArr = new JArray();
            obj["AlarmList"] = alarmListArr;
            for (int i = 0; i < alarms.Count; ++i)
            {
                AlarmItem item = new AlarmItem(alarms.ElementAt(i),
                    labelMode, timeMode);

                JArray alarmItemArray = new JArray();
                alarmItemArray.Add(item.ChannelLabel);
                alarmItemArray.Add(item.AlarmTypeStr);
                alarmItemArray.Add(item.AlarmLevel.ToString());
                alarmItemArray.Add(item.AlarmOnTimeStr);
                alarmItemArray.Add(item.AlarmOffTimeStr);

                alarmListArr.Add(alarmItemArray);
            }
        }

        /// <summary>
        /// 生成完成报表
        /// </summary>
        /// <returns>错误码</returns>
        public ReportErrorCode PostMakeReport()
        {
            // Runs after the Make calls. It checks that the output file can be opened for read and
            // write, then writes the JSON, fills the template, updates fields, saves, closes the
            // handle, releases the wrapper and opens the saved document. If the existing output
            // cannot be opened the result is ReportFileOccupied; any later failure gives
            // MakeReportFailed.
            ReportErrorCode retCode = ReportErrorCode.None;
            FileInfo reportTemplateFileInfo =
                new FileInfo(setting.ReportTemplateFilePath);
            String reportDataFilePath =
                Path.Combine(setting.ResourceDictionary, reportDataFileName);

            try
            {
                if (File.Exists(ReportMaker.ReportOutputFilePath))
                {
                    FileInfo outFileInfo = new FileInfo(ReportMaker.ReportOutputFilePath);
                    // Opening and closing an existing output file for read and write shows whether
                    // another program holds it; the check is skipped when no such file exists.
                    outFileInfo.Open(FileMode.Open, FileAccess.ReadWrite).Close();
                }

            }
            catch (Exception)
            {
                retCode = ReportErrorCode.ReportFileOccupied;
                ReportWrapper.ReportWrapper.RTFinialize();
            }

            if (retCode == ReportErrorCode.None)
            {
                // 准备报表数据json文件
                Boolean ret = SaveJsonData(root, reportDataFilePath);
                // 处理模板文件
                if (ret)
                {
                    ret = ReplaceDoc(reportDataFilePath);
                }
                // 保存报表
                if (ret)
                {
                    try
                    {
                        // Fields are updated only after RTReplace has filled them from the JSON,
                        // and the document is saved only if the update succeeds; the handle is
                        // closed whether or not the save worked.
                        ret = ReportWrapper.ReportWrapper.RTUpdateFields(reportHandler);
                        if (ret)
                        {
                            ret = ReportWrapper.ReportWrapper.RTSaveAsDoc(reportHandler, ReportMaker.ReportOutputFilePath);
                        }
                        ReportWrapper.ReportWrapper.RTClose(reportHandler);
                        // 打开报表
                        if (ret)
                        {
                            OpenDocFile(ReportMaker.ReportOutputFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ret = false;
                        LogWriter.Instance.WriteToLog(ex);
                    }
                }
                // The wrapper is released on every path through this branch, matching RTInitialize
                // in PreMakeReport.
                ReportWrapper.ReportWrapper.RTFinialize();
                retCode = ret ? ReportErrorCode.None : ReportErrorCode.MakeReportFailed;
            }
            return retCode;
        }

        /// <summary>
        /// 生成完成报表
        /// </summary>
        /// <returns>错误码</returns>
        public ReportErrorCode PostMakeReport(String reportFolder, String filePath)
        {
            // An empty folder or name falls back to the Personal folder and reporttmp.docx. The
            // folder is created if it is missing, and a failure to create it is also reported as
            // ReportFileOccupied.
            if (String.IsNullOrEmpty(reportFolder))
            {
                reportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            if (String.IsNullOrEmpty(filePath))
            {
                filePath = "reporttmp.docx";
            }
            String reportOutputFilePath = Path.Combine(reportFolder, filePath);

            ReportErrorCode retCode = ReportErrorCode.None;
            FileInfo reportTemplateFileInfo =
                new FileInfo(setting.ReportTemplateFilePath);
            String reportDataFilePath =
                Path.Combine(setting.ResourceDictionary, reportDataFileName);

            try
            {
                if (!Directory.Exists(reportFolder))
                {
                    Directory.CreateDirectory(reportFolder);
                }

                if (File.Exists(reportOutputFilePath))
                {
                    FileInfo outFileInfo = new FileInfo(reportOutputFilePath);
                    outFileInfo.Open(FileMode.Open, FileAccess.ReadWrite).Close();
                }
            }
            catch (Exception)
            {
                retCode = ReportErrorCode.ReportFileOccupied;
                ReportWrapper.ReportWrapper.RTFinialize();
            }

            if (retCode == ReportErrorCode.None)
            {
                // 准备报表数据json文件
                Boolean ret = SaveJsonData(root, reportDataFilePath);
                // 处理模板文件
                if (ret)
                {
                    ret = ReplaceDoc(reportDataFilePath);
                }
                // 保存报表
                if (ret)
                {
                    try
                    {
                        ret = ReportWrapper.ReportWrapper.RTUpdateFields(reportHandler);
                        if (ret)
                        {
                            ret = ReportWrapper.ReportWrapper.RTSaveAsDoc(reportHandler, reportOutputFilePath);
                        }
                        ReportWrapper.ReportWrapper.RTClose(reportHandler);
                        // 打开报表
                        if (ret)
                        {
                            // The document is opened only after a successful save to the chosen
                            // path.
                            OpenDocFile(reportOutputFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        ret = false;
                        LogWriter.Instance.WriteToLog(ex);
                    }
                }
                ReportWrapper.ReportWrapper.RTFinialize();
                retCode = ret ? ReportErrorCode.None : ReportErrorCode.MakeReportFailed;
            }
            return retCode;
        }

        /// <summary>
        /// 将JSON数据保存到文件
        /// </summary>
        /// <param name="root">JSON根节点</param>
        /// <param name="path">文件保存路径</param>
        /// <returns>是否保存成功</returns>
        private Boolean SaveJsonData(JToken root, String path)
        {
            Boolean ret = false;
            try
            {
                // Deleting first makes AppendAllText write a fresh file instead of adding to the
                // last run's data; any error is logged and gives false.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.AppendAllText(path, root.ToString(), System.Text.Encoding.UTF8);
                ret = true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return ret;
        }

        /// <summary>
        /// 替换文档域
        /// </summary>
        /// <param name="reportDataFilePath">报表数据JSON文件路径</param>
        /// <returns>替换结果</returns>
        private Boolean ReplaceDoc(String reportDataFilePath)
        {
            // The data file is registered before the template is opened; if that fails, no
            // template is opened and false is returned.
            Boolean ret = ReportWrapper.ReportWrapper.RTSetDataFile(reportDataFilePath);
            if (ret)
            {
                try
                {
                    // reportHandler stays zero if opening fails, and ret then turns false.
                    reportHandler = ReportWrapper.ReportWrapper.RTOpen(setting.ReportTemplateFilePath,
                        reportJasonKey, resourcePath);
                    if (reportHandler != IntPtr.Zero)
                    {
                        ret = ReportWrapper.ReportWrapper.RTReplace(reportHandler, true);
                    }
                    else
                    {
                        ret = false;
                    }
                }
                catch
                {
                    ret = false;
                    // Exceptions from opening or replacing are logged as a template file error and
                    // give false.
                    LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Error, Resource.IDS_ReportTemplateFileError);
                }
            }

            return ret;
        }

        /// <summary>
        /// 打开文档
        /// </summary>
        /// <param name="path">文档路径</param>
        private void OpenDocFile(String path)
        {
            // A missing file is skipped, and any exception from Process.Start is ignored, so
            // opening the document never changes the result.
            if (File.Exists(path))
            {
                try
                {
                    Process.Start(path);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region help methods

        /// <summary>
        /// 报表格式化字符串
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns>格式化字符串</returns>
        private String FormatStringForReport(String strValue)
        {
            // Null and empty both become an empty string, so each info key is written with a
            // string value.
            if (strValue != null && strValue.Length > 0)
            {
                return strValue;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Searches the first TagNum tags in order for a channel number equal to chNo and stops at
        /// the first match. Channel numbers 5, 7, 7 with chNo 7 give the tag at index 1, and no
        /// match gives null and -1. provider must not be null.
        /// </summary>
        private TagInfo GetProviderTag(IDataProvider provider, long chNo, out int index)
        {
            index = -1;
            TagInfo tag = null;
            for (int i = 0; i < provider.TagNum && tag == null; i++)
            {
                if (provider.Tags[i].channelInfo.no == chNo)
                {
                    tag = provider.Tags[i];
                    index = i;
                }
            }

            return tag;
        }

        #endregion
    }
}

/*
 * Builds a report document by collecting values into a JSON tree, writing that tree to a file and
 * handing the file and a template to the ReportWrapper calls. A caller runs Setup first, then
 * PreMakeReport, which initializes the wrapper, resets the tree and copies cursor positions and
 * the used channels of the selected display group into each monitor group. Next come the Make
 * methods, each writing keys into the object stored under root["Report"]. Finally PostMakeReport
 * saves the JSON, fills the template, saves the result to a fixed output path and opens it. Keys
 * are Resource strings, many suffixed with the monitor group number, and table-like parts are
 * arrays of row arrays.
 */
using Newtonsoft.Json.Linq;
using MelviRix.Data.Core;
using MelviRix.Device;
using MelviRix.Log;
using MelviRix.ReportWrapper;
using MelviRix.WPF.Controls;
using MelviRix.WPF.Controls.Monitor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;


namespace MelviRix.Report
{
    public class ReportMaker
    {
        /// <summary>
        /// A fixed path in the user's Personal folder, so each report replaces the previous output
        /// file; PostMakeReport stops early when this file exists but cannot be opened for read and
        /// write.
        /// </summary>
        public static readonly string ReportOutputFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "reporttmp.docx");

        /// <summary>
        /// Index into each group's DisplaySetting.groups that selects whose cursors and waves are
        /// reported.
        /// </summary>
        int groupNo;
        ReportSetting setting;
        string resourcePath;
        /// <summary>
        /// Set by ReplaceDoc from RTOpen, then used by PostMakeReport to update fields, save and
        /// close; it stays zero when the template cannot be opened.
        /// </summary>
        private IntPtr reportHandler = IntPtr.Zero;

        /// <summary>
        /// root is the whole tree written to report.json, and obj is the object under
        /// root["Report"] that every Make method fills.
        /// </summary>
        private JObject root;
        private JObject obj;
        /// <summary>
        /// The same value names the top-level JSON key and is passed to RTOpen along with the
        /// template.
        /// </summary>
        private readonly string reportJasonKey = "Report";
        private readonly string reportDataFileName = "report.json";

        /// <summary>
        /// Must run before PreMakeReport and the Make methods, which read setting and groupNo;
        /// resourcePath gains a trailing backslash, so "C:\res" becomes "C:\res\".
        /// </summary>
        public void Setup(ReportSetting reportSetting, int groupNo)
        {
            this.groupNo = groupNo;
            setting = reportSetting;
            resourcePath = reportSetting.ResourceDictionary + "\\";
        }
        /// <summary>
        /// Replaces root and obj with empty objects, discarding any earlier run's data. The return
        /// value reflects only RTInitialize, so a null setting or a null group list still returns
        /// None with no channels gathered.
        /// </summary>
        public ReportErrorCode PreMakeReport()
        {
            bool result;
            result = MelviRix.ReportWrapper.ReportWrapper.RTInitialize(false);
            root = new JObject();
            obj = new JObject();
            root[reportJasonKey] = obj;


            if (result && setting != null && setting.MonitorGroupDatas != null)
            {
                for (int i = 0; i < setting.MonitorGroupDatas.Count; i++)
                {
                    MonitorGroupData monitorGroupData = setting.MonitorGroupDatas[i];
                    if (monitorGroupData.Used)
                    {
                        // groupNo must be a valid index into this group's groups array; the cursor
                        // positions copied here are the ones MakeCurosrData reports later.
                        GroupSetting groupSetting = monitorGroupData.DisplaySetting.groups[groupNo];
                        monitorGroupData.CursorA = groupSetting.cursorA;
                        monitorGroupData.CursorB = groupSetting.cursorB;
                        for (int j = 0; j < groupSetting.waves.Length; j++)
                        {
                            WaveSetting waveSetting = groupSetting.waves[j];
                            // Only waves marked in use whose logical channel number matches a
                            // provider tag become channels; the stored index is that tag's
                            // position in provider.Tags, which GetData later receives.
                            if (waveSetting != null && waveSetting.use == true)
                            {
                                int index;
                                TagInfo providerTag = GetProviderTag(monitorGroupData.Provider, waveSetting.logicalChNo, out index);
                                if (providerTag != null)
                                {
                                    monitorGroupData.Channels.Add(new SChannelSetting() { ChannelIndex = index, Tag = providerTag, Wave = waveSetting });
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
            else
            {
                return ReportErrorCode.None;
            }
        }
        /// <summary>
        /// Writes one key per used header item, named by the resource string that InnerName looks
        /// up and holding SelectedContent, with null turned into an empty string. Unused items
        /// leave no key. Start and end times come from the setting, and the creation time is the
        /// moment of this call.
        /// </summary>
        public void MakeReportInfoData()
        {
            for (int i = 0; i < setting.ReportInfoItems.Count; i++)
            {
                if (setting.ReportInfoItems[i].Used)
                {
                    obj[Resource.ResourceManager.GetString(setting.ReportInfoItems[i].InnerName)] = FormatStringForReport(setting.ReportInfoItems[i].SelectedContent);
                }
            }

            obj[Resource.IDS_StartTime] = DataUtility.GetDateTimeStr(setting.StartTime);
            obj[Resource.IDS_EndTime] = DataUtility.GetDateTimeStr(setting.EndTime);
            obj[Resource.IDS_CreateTime] = DataUtility.GetDateTimeStr(DateTime.Now);
        }

        /// <summary>
        /// Stores the given image path under the picture key; this method does not check whether
        /// the file exists.
        /// </summary>
        public void MakeReportTrendImageData(string trendImageFileName)
        {
            obj[Resource.IDS_PicturePath] = trendImageFileName;
        }

        /// <summary>
        /// Every group, used or not, gets an interval string (empty for unused groups) and a config
        /// array holding one [title, colour] row per channel that PreMakeReport gathered.
        /// </summary>
        public void MakeReportChannelSettingData()
        {
            if (setting.MonitorGroupDatas != null)
            {
                for (int i = 0; i < setting.MonitorGroupDatas.Count; i++)
                {
                    MonitorGroupData monitorGroupData = setting.MonitorGroupDatas[i];
                    string intervalStr = "";
                    if (monitorGroupData.Used)
                    {
                        intervalStr = DataUtility.GetIntervalStr(monitorGroupData.Interval);


                    }
                    obj[Resource.IDS_MonitorInterval + monitorGroupData.MonitorGroupNo.ToString()] = intervalStr;
                    // Inside this loop the local root and obj are JSON arrays that hide the fields
                    // of the same names; the keys are still written to the obj field.
                    JArray root = new JArray();
                    obj[Resource.IDS_MonitorGroupConfigPath + monitorGroupData.MonitorGroupNo.ToString()] = root;
                    for (int j = 0; j < monitorGroupData.Channels.Count; j++)
                    {
                        SChannelSetting channelSetting = monitorGroupData.Channels[j];
                        JArray obj = new JArray();
                        // The converter is stored on a static member of TagInfoUtility and maps a
                        // tag's channel number through ChannelNoHelper; it is assigned again
                        // before each title lookup.
                        TagInfoUtility.ChannelNoConvertor = (tag) =>
                        {
                            return ChannelNoHelper.Convert((uint)tag.channelInfo.no);
                        };
                        obj.Add(TagInfoUtility.GetTagDisplayTitle(channelSetting.Tag, monitorGroupData.DisplaySetting.labelMode));
                        // Packs the colour with B in bits 16-23, G in bits 8-15 and R in bits 0-7;
                        // for R=0x12, G=0x34 and B=0x56 the stored value is 0x563412.
                        int rgb = channelSetting.Wave.color.B;
                        rgb = rgb << 8;
                        rgb = rgb + channelSetting.Wave.color.G;
                        rgb = rgb << 8;
                        rgb = rgb + channelSetting.Wave.color.R;
                        obj.Add(rgb);

                        root.Add(obj);
                    }

                }
            }
        }

        /// <summary>
        /// Every group gets a cursor array key. When makeCursor is true and the group is used, the
        /// method also writes the cursor positions, their difference, the times at both cursors and
        /// the gap between them, plus one [title, value at A, value at B, difference] row per
        /// channel. Otherwise the array stays empty and none of these keys are written.
        /// </summary>
        public void MakeCurosrData(bool makeCursor)
        {
            if (setting.MonitorGroupDatas != null)
            {
                for (int i = 0; i < setting.MonitorGroupDatas.Count; i++)
                {
                    MonitorGroupData monitorGroupData = setting.MonitorGroupDatas[i];
                    JArray root = new JArray();
                    obj[Resource.IDS_CursorValuePath + monitorGroupData.MonitorGroupNo.ToString()] = root;
                    if (makeCursor && monitorGroupData.Used)
                    {
                        //Cursor A, Cursor B,Diff
                        obj[string.Format(Resource.IDS_CursorValue, monitorGroupData.MonitorGroupNo, "A")] = monitorGroupData.CursorA.ToString();
                        obj[string.Format(Resource.IDS_CursorValue, monitorGroupData.MonitorGroupNo, "B")] = monitorGroupData.CursorB.ToString();
                        // With CursorA 100 and CursorB 250 the difference key holds "150"; B
                        // placed before A gives a negative count.
                        obj[string.Format(Resource.IDS_CursorValueDiff, monitorGroupData.MonitorGroupNo)] = (monitorGroupData.CursorB - monitorGroupData.CursorA).ToString();

                        DateTime tA = new DateTime();
                        DateTime tB = new DateTime();
                        monitorGroupData.Provider.GetTime(monitorGroupData.CursorA, ref tA);
                        monitorGroupData.Provider.GetTime(monitorGroupData.CursorB, ref tB);
                        // In a custom format string, '/' and ':' are replaced by the current
                        // culture's date and time separators, so the text can vary between
                        // machines.
                        obj[string.Format(Resource.IDS_CursorTime, monitorGroupData.MonitorGroupNo, "A")] = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", tA);
                        obj[string.Format(Resource.IDS_CursorTime, monitorGroupData.MonitorGroupNo, "B")] = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", tB);
                        // The hours count whole days too, so a gap of 1 day 2 hours shows as
                        // 26:00:00 000, and cursor B before cursor A gives a minus sign.
                        obj[string.Format(Resource.IDS_CursorTimeDiff, monitorGroupData.MonitorGroupNo)] = DataUtility.GetTimeSpanStr(tB - tA);

                        // The cursor checks below do not depend on the channel, so a negative
                        // cursor leaves the array empty while the position and time keys above are
                        // still written.
                        for (int j = 0; j < monitorGroupData.Channels.Count; j++)
                        {
                            //Value at A and Value At B
                            if (monitorGroupData.CursorA >= 0)
                            {
                                if (monitorGroupData.CursorB >= 0)
                                {

                                    SChannelSetting channelSetting = monitorGroupData.Channels[j];
                                    JArray obj = new JArray();
                                    obj.Add(TagInfoUtility.GetTagDisplayTitle(channelSetting.Tag, monitorGroupData.DisplaySetting.labelMode));

                                    double vA = 0, vB = 0, diffValue = 0.0f;
                                    ushort dataA = 0;
                                    ushort dataB = 0;
                                    monitorGroupData.Provider.GetData(channelSetting.ChannelIndex, monitorGroupData.CursorA, ref vA, ref dataA);
                                    monitorGroupData.Provider.GetData(channelSetting.ChannelIndex, monitorGroupData.CursorB, ref vB, ref dataB);
                                    // The high byte of each 16-bit data word is read as the
                                    // DataStatus, and only status NONE lets the number itself be
                                    // shown.
                                    DataStatus dataStatusA = (DataStatus)(byte)(dataA >> 8);
                                    DataStatus dataStatusB = (DataStatus)(byte)(dataB >> 8);

                                    //Calculate diff value
                                    diffValue = vB - vA;
                                    // Without automatic conversion, values use fixed-point with
                                    // the tag's decimalPoint digits (3.14159 with decimalPoint 2
                                    // gives "3.14"), and any other status shows its label; with
                                    // conversion, DataHelper builds the text from the value,
                                    // status, decimals and unit.
                                    if (!monitorGroupData.DisplaySetting.dimensionAutoConvert)
                                    {
                                        if (dataStatusA == DataStatus.NONE)
                                        {
                                            string fstrFormat = string.Format("F{0}", channelSetting.Tag.decimalPoint);
                                            obj.Add(vA.ToString(fstrFormat));
                                        }
                                        else
                                        {
                                            obj.Add(DataStatusHelper.GetStatusLabel(dataStatusA));
                                        }
                                        if (dataStatusB == DataStatus.NONE)
                                        {
                                            string fstrFormat = string.Format("F{0}", channelSetting.Tag.decimalPoint);
                                            obj.Add(vB.ToString(fstrFormat));
                                        }
                                        else
                                        {
                                            obj.Add(DataStatusHelper.GetStatusLabel(dataStatusB));
                                        }
                                    }
                                    else
                                    {
                                        obj.Add(DataHelper.ConvertValueToString(vA, dataStatusA, (int)(channelSetting.Tag.decimalPoint), channelSetting.Tag.channelInfo.unit, 1));
                                        obj.Add(DataHelper.ConvertValueToString(vB, dataStatusB, (int)(channelSetting.Tag.decimalPoint), channelSetting.Tag.channelInfo.unit, 1));
                                    }



                                    // The difference is printed only when both samples have status
                                    // NONE, and then as plain fixed-point without a unit;
                                    // otherwise the cell holds a single space.
                                    if (dataStatusA != DataStatus.NONE
                                           || dataStatusB != DataStatus.NONE)
                                    {
                                        obj.Add(" ");
                                    }
                                    else
                                    {
                                        string fstrFormat = string.Format("F{0}", channelSetting.Tag.decimalPoint);
                                        obj.Add(diffValue.ToString(fstrFormat));
                                    }
                                    root.Add(obj);
                                }




                            }


                        }


                    }

                }
            }
        }

        /// <summary>
        /// For each used group with a matching result, writes cursor positions and times, then one
        /// row per channel of min, max, average, max minus min and RMS, or five "-" cells for a
        /// channel whose result is not valid. Unused groups and groups without a result keep the
        /// empty array stored first.
        /// </summary>
        public void MakeDataStatisticData(List<StatisticResult> statisticResults, LabelMode labelMode, int timeMode)
        {
            if (statisticResults != null)
            {
                if (setting.MonitorGroupDatas != null)
                {
                    for (int i = 0; i < setting.MonitorGroupDatas.Count; i++)
                    {
                        MonitorGroupData monitorGroupData = setting.MonitorGroupDatas[i];
                        JArray root = new JArray();
                        obj[Resource.IDS_StatisticsPath + monitorGroupData.MonitorGroupNo.ToString()] = root;
                        if (monitorGroupData.Used)
                        {
                            // Find returns the first result whose group number matches.
                            StatisticResult statisticResult = statisticResults.Find(s => s.MonitorGroupNo == monitorGroupData.MonitorGroupNo);
                            if (statisticResult != null)
                            {
                                obj[string.Format(Resource.IDS_StatisticCursorValue, statisticResult.MonitorGroupNo, "A")] = statisticResult.CursorA.ToString();
                                obj[string.Format(Resource.IDS_StatisticCursorValue, statisticResult.MonitorGroupNo, "B")] = statisticResult.CursorB.ToString();
                                obj[string.Format(Resource.IDS_StatisticCursorValueDiff, statisticResult.MonitorGroupNo)] = (statisticResult.CursorB - statisticResult.CursorA).ToString();

                                // DataUtility computes each cursor time from the result's start or
                                // end time, the cursor position, the interval and timeMode.
                                obj[string.Format(Resource.IDS_StatisticCursorTime, statisticResult.MonitorGroupNo, "A")] = DataUtility.GetDateTimeStr(statisticResult.StartTime, statisticResult.CursorA, statisticResult.Interval, timeMode);
                                obj[string.Format(Resource.IDS_StatisticCursorTime, statisticResult.MonitorGroupNo, "B")] = DataUtility.GetDateTimeStr(statisticResult.EndTime, statisticResult.CursorB, statisticResult.Interval, timeMode);
                                // The time difference uses StartTime and EndTime, not the cursor
                                // positions.
                                obj[string.Format(Resource.IDS_StatisticCursorTimeDiff, statisticResult.MonitorGroupNo)] = DataUtility.GetTimeSpanStr(statisticResult.EndTime - statisticResult.StartTime);


                                // This array replaces the empty one stored under the same key
                                // above.
                                JArray statisticArray = new JArray();
                                obj[Resource.IDS_StatisticsPath + monitorGroupData.MonitorGroupNo.ToString()] = statisticArray;
                                for (int j = 0; j < statisticResult.StatisticList.Count; j++)
                                {
                                    SChannelStatisticResult schannelStatisticResult = statisticResult.StatisticList[j];
                                    JArray objchild = new JArray();
                                    objchild.Add(TagInfoUtility.GetTagDisplayTitle(schannelStatisticResult.TagInfo, monitorGroupData.DisplaySetting.labelMode));
                                    if (schannelStatisticResult.Valid)
                                    {
                                        // Min 1.5 and Max 4.2 with decimalPoint 1 give "1.5" and
                                        // "4.2", and a peak-to-peak value of "2.7".
                                        string fstrFormat = string.Format("F{0}", schannelStatisticResult.TagInfo.decimalPoint);
                                        objchild.Add(schannelStatisticResult.Min.ToString(fstrFormat));
                                        objchild.Add(schannelStatisticResult.Max.ToString(fstrFormat));
                                        objchild.Add(schannelStatisticResult.Average.ToString(fstrFormat));
                                        objchild.Add((schannelStatisticResult.Max - schannelStatisticResult.Min).ToString(fstrFormat));//峰峰值
                                        objchild.Add(schannelStatisticResult.RMS.ToString(fstrFormat));

                                    }
                                    else
                                    {
                                        objchild.Add("-");
                                        objchild.Add("-");
                                        objchild.Add("-");
                                        objchild.Add("-");
                                        objchild.Add("-");
                                    }
                                    statisticArray.Add(objchild);
                                }


                            }
                        }

                    }
                }
            }
            else if (setting.MonitorGroupDatas != null)
            {
                // With no results every group still gets an empty Statistics array.
                for (int i = 0; i < setting.MonitorGroupDatas.Count; i++)
                {
                    int monitorGroupNo = setting.MonitorGroupDatas[i].MonitorGroupNo;
                    JArray root = new JArray();
                    obj[Resource.IDS_StatisticsPath + monitorGroupNo.ToString()] = root;
                }


            }


        }

        /// <summary>
        /// Writes one alarm array with a [channel label, type, level, on time, off time] row per
        /// alarm, in the set's sort order; AlarmItem formats the labels and times from labelMode
        /// and timeMode.
        /// </summary>
        public void MakeAlarmData(SortedSet<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {

            JArray root = new JArray();
            obj[Resource.IDS_AlarmPath] = root;
            for (int i = 0; i < alarms.Count; i++)
            {
                AlarmItem item = new AlarmItem(alarms.ElementAt(i), labelMode, timeMode);
                JArray obj = new JArray();
                obj.Add(item.ChannelLabel);
                obj.Add(item.AlarmTypeStr);
                obj.Add(item.AlarmLevel.ToString());
                obj.Add(item.AlarmOnTimeStr);
                obj.Add(item.AlarmOffTimeStr);
                root.Add(obj);

            }
        }

        /// <summary>
        /// Returns ReportFileOccupied if the existing output file cannot be opened for read and
        /// write. Otherwise it saves the JSON, fills the template, updates fields, saves to the
        /// output path, closes and opens the document. The first failing step makes the result
        /// MakeReportFailed.
        /// </summary>
        public ReportErrorCode PostMakeReport()
        {
            ReportErrorCode reportErrorCode = ReportErrorCode.None;
            string jsonDataFilePath;
            FileInfo reportTemplateFileInfo = new FileInfo(setting.ReportTemplateFilePath);

            

            jsonDataFilePath = Path.Combine(setting.ResourceDictionary, reportDataFileName);


            try
            {
                if (File.Exists(ReportOutputFilePath))
                {
                    FileInfo fileInfo = new FileInfo(ReportOutputFilePath);
                    // Opening and immediately closing the file is a probe: it throws when the file
                    // cannot be opened for read and write, for example while another process holds
                    // it without sharing.
                    fileInfo.Open(FileMode.Open, FileAccess.ReadWrite).Close();
                }
            }
            catch (Exception)
            {
                reportErrorCode = ReportErrorCode.ReportFileOccupied;
                MelviRix.ReportWrapper.ReportWrapper.RTFinialize();
            }

            if (reportErrorCode == ReportErrorCode.None)
            {
                bool saveJsonData = SaveJsonData(root, jsonDataFilePath);
                if (saveJsonData)
                {
                    saveJsonData = ReplaceDoc(jsonDataFilePath);
                }
                if (saveJsonData)
                {
                    try
                    {
                        saveJsonData = MelviRix.ReportWrapper.ReportWrapper.RTUpdateFields(reportHandler);
                        if (saveJsonData)
                        {
                            saveJsonData = MelviRix.ReportWrapper.ReportWrapper.RTSaveAsDoc(reportHandler, ReportOutputFilePath);
                        }
                        // The document is closed whether the field update and save succeeded or
                        // not, as long as neither threw.
                        MelviRix.ReportWrapper.ReportWrapper.RTClose(reportHandler);
                        if (saveJsonData)
                        {
                            // Only a saved document is opened; OpenDocFile swallows its own
                            // failures, so the result stays None even if nothing opens.
                            OpenDocFile(ReportOutputFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        saveJsonData = false;
                        LogWriter.Instance.WriteToLog(ex);
                    }

                }
                // Finalizes the wrapper that PreMakeReport initialized, whatever the steps above
                // returned.
                MelviRix.ReportWrapper.ReportWrapper.RTFinialize();
                reportErrorCode = saveJsonData ? ReportErrorCode.None : ReportErrorCode.MakeReportFailed;
            }

            return reportErrorCode;
        }



        /// <summary>
        /// Replaces any file at path with the text of root, which JToken.ToString writes as
        /// indented JSON; any exception is logged and gives false.
        /// </summary>
        private bool SaveJsonData(JToken root, string path)
        {

            bool result = false;
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.AppendAllText(path, root.ToString(), System.Text.Encoding.UTF8);
                result = true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return result;

        }

        /// <summary>
        /// Points the wrapper at the JSON file, opens the template with the report key and resource
        /// folder, then runs the replacement. An exception from opening or replacing is logged as a
        /// template error and gives false.
        /// </summary>
        private bool ReplaceDoc(string reportDataFilePath)
        {
            bool ret = MelviRix.ReportWrapper.ReportWrapper.RTSetDataFile(reportDataFilePath);
            if (ret)
            {
                try
                {
                    reportHandler = MelviRix.ReportWrapper.ReportWrapper.RTOpen(setting.ReportTemplateFilePath, reportJasonKey, resourcePath);
                    // A zero handle means the template could not be opened, so ret turns false.
                    if (reportHandler != IntPtr.Zero)
                    {
                        ret = MelviRix.ReportWrapper.ReportWrapper.RTReplace(reportHandler, true);
                    }
                    else
                    {
                        ret = false;
                    }
                }
                catch
                {
                    ret = false;
                    LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Error, Resource.IDS_ReportTemplateFileError);
                }
            }

            return ret;
        }

        /// <summary>
        /// Passes the path to Process.Start so the system can open the file; any exception is
        /// ignored.
        /// </summary>
        private void OpenDocFile(string path)
        {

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


        /// <summary>
        /// Turns null into an empty string; any other value, "" included, comes back unchanged.
        /// </summary>
        private string FormatStringForReport(string strValue)
        {
            if (strValue != null && strValue.Length > 0)
                return strValue;
            return "";
        }

        /// <summary>
        /// Returns the first tag in provider.Tags whose channel number equals chNo, with its
        /// position in index; with no match it returns null and index -1. Later matches are skipped
        /// because tag is already set.
        /// </summary>
        private TagInfo GetProviderTag(IDataProvider provider, long chNo, out int index)
        {
            index = -1;
            TagInfo tag = null;
            for (int i = 0; i < provider.TagNum; i++)
            {
                if (tag == null)
                {
                    if (provider.Tags[i].channelInfo.no == chNo)
                    {
                        tag = provider.Tags[i];
                        index = i;
                    }
                }
            }
            return tag;
        }
    }
}

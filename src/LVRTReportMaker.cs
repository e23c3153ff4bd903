/*
 * Builds the data for a report document as one JSON object, saves it as report.json in the
 * resource folder, and passes it to the native ReportWrapper, which fills a template and saves and
 * opens a .docx. The order of calls is Setup, then PreMakeReport, then any of the Make* methods,
 * then one PostMakeReport overload or CloseMaker. PreMakeReport starts the wrapper, creates the
 * shared root/obj pair and fills each used group's Channels list. The Make* methods write keys
 * into obj, and the channel and cursor sections read those Channels lists. PostMakeReport
 * serializes root, drives the wrapper through the reportHandler field, and shuts the wrapper down
 * on every path.
 */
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
    public class LVRTReportMaker
    {
        /// <summary>
        /// Handle returned by RTOpen in ReplaceDoc; PostMakeReport then passes it to
        /// RTUpdateFields, RTSaveAsDoc and RTClose.
        /// </summary>
        private IntPtr reportHandler = IntPtr.Zero;
        /// <summary>
        /// Serves both as the top-level JSON key that wraps obj and as the key handed to RTOpen, so
        /// the two uses must stay equal for the wrapper to find the data.
        /// </summary>
        private readonly string reportJasonKey = "Report";
        /// <summary>
        /// Name of the JSON file written next to the template resources; it is deleted and
        /// rewritten on every PostMakeReport.
        /// </summary>
        private readonly string reportDataFileName = "report.json";

        /// <summary>
        /// Resolves to reporttmp.docx inside the current user's Personal (Documents) folder.
        /// </summary>
        public static readonly string ReportOutputFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "reporttmp.docx");

        /// <summary>
        /// Index into each group's DisplaySetting.groups; it picks which display group's cursors
        /// and waves PreMakeReport copies.
        /// </summary>
        private int groupNo;
        private ReportSetting setting = null;
        private string resourcePath;
        /// <summary>
        /// The serialized document has the shape {"Report": obj}; root exists only to hold that
        /// outer key.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject root;
        /// <summary>
        /// Receives every report key; it stays null until PreMakeReport runs, so the Make* methods
        /// fail before then.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject obj;



        /// <summary>
        /// Stores the settings and group index; resourcePath gets a trailing backslash, so "C:\res"
        /// becomes "C:\res\" before it is passed to RTOpen.
        /// </summary>
        public void Setup(ReportSetting reportSetting, int groupNo)
        {
            this.groupNo = groupNo;
            setting = reportSetting;

            this.resourcePath = reportSetting.ResourceDictionary + "\\";
        }


        public Newtonsoft.Json.Linq.JObject GetReportObj()
        {
            return obj;
        }


        /// <summary>
        /// Initializes the wrapper and rebuilds root and obj even if initialization fails, so the
        /// Make* methods still have an object to write into. For each used group it copies cursors
        /// A and B from display group groupNo. It also adds one SChannelSetting for each enabled
        /// wave whose logical channel matches a provider tag. Entries are appended to whatever
        /// Channels already holds.
        /// </summary>
        public ReportErrorCode PreMakeReport()
        {
            bool result = ReportWrapper.ReportWrapper.RTInitialize(false);


            root = new Newtonsoft.Json.Linq.JObject();
            obj = new Newtonsoft.Json.Linq.JObject();
            root[this.reportJasonKey] = obj;

            if(result == true)
            {
                if(setting != null && setting.MonitorGroupDatas != null)
                {
                    for(int i= 0; i < setting.MonitorGroupDatas.Count; i++)
                    {
                        MonitorGroupData monitorGroupData = setting.MonitorGroupDatas[i];

                        if(monitorGroupData.Used)
                        {
                            GroupSetting gd = monitorGroupData.DisplaySetting.groups[groupNo];
                            monitorGroupData.CursorA = gd.cursorA;
                            monitorGroupData.CursorB = gd.cursorB;

                            for(int j=0; j < gd.waves.Length; j++)
                            {
                                WaveSetting wd = gd.waves[j];
                                if(wd != null && wd.use)
                                {
                                    int chIndex = 0;
                                    // chIndex is the tag's position in provider.Tags; GetData in
                                    // MakeCurosrData later reads values with it, and waves with no
                                    // matching tag are skipped.
                                    var tagInfo = this.GetProviderTag(monitorGroupData.Provider, wd.logicalChNo, out chIndex);
                                    if (tagInfo != null)
                                    {
                                        monitorGroupData.Channels.Add(new SChannelSetting()
                                        {
                                            ChannelIndex = chIndex,
                                            Tag = tagInfo,
                                            Wave = wd,
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Only a failed RTInitialize gives this code; a null setting or missing group list
                // still returns None with no channels collected.
                return ReportErrorCode.MakeReportFailed;
            }

            return ReportErrorCode.None;
        }


        /// <summary>
        /// Writes one key for each used info item, named after InnerName with every "IDS_" removed;
        /// for example "IDS_Title" is written as "Title". Null or empty content becomes "".
        /// StartTime and StopTime are "" when unset, and CreateTime is the moment this method runs.
        /// </summary>
        public void MakeReportInfoData()
        {
            for (int i=0; i < this.setting.ReportInfoItems.Count; i++)
            {
                if (this.setting.ReportInfoItems[i].Used)
                {

                    this.obj[this.setting.ReportInfoItems[i].InnerName.Replace("IDS_", "")] = this.FormatStringForReport(this.setting.ReportInfoItems[i].SelectedContent);
                }
            }

            this.obj["StartTime"] = this.GetDateTimeStr(this.setting.StartTime);
            this.obj["StopTime"] = this.GetDateTimeStr(this.setting.EndTime);
            this.obj["CreateTime"] = this.GetDateTimeStr(DateTime.Now);
        }


        /// <summary>
        /// Returns "" for a missing value, otherwise a sortable 24-hour form such as "2020-01-31
        /// 14:05:09".
        /// </summary>
        private string GetDateTimeStr(DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return "";
            }

            return dt.Value.ToString("yyyy-MM-dd HH:mm:ss");
        }


        /// <summary>
        /// Stores only the given file name under "Trend"; the image itself is not read here.
        /// </summary>
        public void MakeReportTrendImageData(string trendImageFileName)
        {
            this.obj["Trend"] = trendImageFileName;
        }


        /// <summary>
        /// For every group, writes SamplingInterval&lt;n&gt; (empty for unused groups) and
        /// MeasurementGroupSetting&lt;n&gt;, an array of [title, color] pairs, one for each entry
        /// in Channels. Group 2, for example, gives the keys "SamplingInterval2" and
        /// "MeasurementGroupSetting2". Channels is filled by PreMakeReport, so this must run after
        /// it.
        /// </summary>
        public void MakeReportChannelSettingData()
        {
            if(this.setting.MonitorGroupDatas != null)
            {
                for(int i= 0; i < this.setting.MonitorGroupDatas.Count; i++)
                {
                    MonitorGroupData monitorGroupData = this.setting.MonitorGroupDatas[i];

                    string strSamplingInterval = "";
                    if (monitorGroupData.Used)
                    {
                        strSamplingInterval = DataUtility.GetIntervalStr(monitorGroupData.Interval);
                    }
                    this.obj["SamplingInterval" + monitorGroupData.MonitorGroupNo.ToString()] = strSamplingInterval;


                    Newtonsoft.Json.Linq.JArray mcs = new Newtonsoft.Json.Linq.JArray();
                    this.obj["MeasurementGroupSetting" + monitorGroupData.MonitorGroupNo.ToString()] = mcs;
                    for (int j = 0; j < monitorGroupData.Channels.Count; j++)
                    {
                        var channelSetting = monitorGroupData.Channels[j];

                        Newtonsoft.Json.Linq.JArray channelDataAry = new Newtonsoft.Json.Linq.JArray();

                        // Channel Name

                        TagInfoUtility.ChannelNoConvertor = (tag) =>
                        {
                            // This converter is a static assignment made before GetTagDisplayTitle
                            // is called and it remains set after this method; it maps a tag to
                            // ChannelNoHelper.Convert of its channelInfo.no taken as an unsigned
                            // number.
                            return ChannelNoHelper.Convert((uint)tag.channelInfo.no);
                        };

                        channelDataAry.Add(channelSetting.Tag.GetTagDisplayTitle(monitorGroupData.DisplaySetting.labelMode));



                        // Color
                        int iCvalue = channelSetting.Wave.color.B;
                        // Packs the color as B<<16 | G<<8 | R; for example R=0x12, G=0x34, B=0x56
                        // gives 0x563412, written as 5649426.
                        iCvalue <<= 8;
                        iCvalue += channelSetting.Wave.color.G;
                        iCvalue <<= 8;
                        iCvalue += channelSetting.Wave.color.R;

                        channelDataAry.Add(iCvalue);

                        mcs.Add(channelDataAry);
                    }

                }
            }
        }


        /// <summary>
        /// CursorValue&lt;n&gt; is always written as an array, so every group key exists even when
        /// it stays empty. The cursor, time and difference keys and the channel rows are added only
        /// when makeCursor is set and the group is used. Each row holds a name with its unit, the
        /// value at A, the value at B and B minus A.
        /// </summary>
        public void MakeCurosrData(bool makeCursor)
        {

            if (this.setting.MonitorGroupDatas != null)
            {
                for (int i = 0; i < this.setting.MonitorGroupDatas.Count; i++)
                {
                    MonitorGroupData monitorGroupData = this.setting.MonitorGroupDatas[i];

                    Newtonsoft.Json.Linq.JArray cursorChValueAry = new Newtonsoft.Json.Linq.JArray();
                    this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString()] = cursorChValueAry;


                    if (makeCursor && monitorGroupData.Used)
                    {
                        this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString() + "-Cursor" + "A"] = monitorGroupData.CursorA.ToString();
                        this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString() + "-Cursor" + "B"] = monitorGroupData.CursorB.ToString();
                        // Cursor positions are sample indexes, so A=100 and B=250 give the
                        // difference "150"; it is negative when B precedes A.
                        this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString() + "-Cursor Difference"] = (monitorGroupData.CursorB - monitorGroupData.CursorA).ToString();


                        DateTime dtA = default(DateTime), dtB = default(DateTime);
                        // GetTime fills the times through ref; if it leaves them untouched they
                        // keep the default DateTime, printed as 0001/01/01 00:00:00.000.
                        monitorGroupData.Provider.GetTime(monitorGroupData.CursorA, ref dtA);
                        monitorGroupData.Provider.GetTime(monitorGroupData.CursorB, ref dtB);


                        this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString() + "-Time" + "A"] = String.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", dtA);
                        this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString() + "-Time" + "B"] = String.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", dtB);
                        // The hours count whole days too, and milliseconds are appended as three
                        // digits. For example, 1.5 s becomes "00:00:01 500", and 25 h becomes
                        // "25:00:00 000".
                        this.obj["CursorValue" + monitorGroupData.MonitorGroupNo.ToString() + "-Time Difference"] = DataUtility.GetTimeSpanStr(dtB - dtA);

                        for (int j = 0; j < monitorGroupData.Channels.Count; j++)
                        {
                            // With either cursor negative no channel rows are produced, yet the
                            // cursor and time keys above are still written.
                            if(monitorGroupData.CursorA >= 0 && monitorGroupData.CursorB >= 0)
                            {
                                var channelSetting = monitorGroupData.Channels[j];

                                Newtonsoft.Json.Linq.JArray chCursorValueAry = new Newtonsoft.Json.Linq.JArray();

                                // Channel Name
                                string name = channelSetting.Tag.GetTagDisplayTitle(monitorGroupData.DisplaySetting.labelMode);
                                if (!string.IsNullOrWhiteSpace(channelSetting.Tag.channelInfo.unit))
                                {
                                    // The unit is appended in parentheses only when it has visible
                                    // text, for example "Temp(°C)".
                                    name += "(" + channelSetting.Tag.channelInfo.unit + ")";
                                }
                                chCursorValueAry.Add(name);


                                // Value
                                double diff = 0;
                                UInt16 statusA = 0, statusB = 0;
                                double valueA = 0, valueB = 0;

                                monitorGroupData.Provider.GetData(channelSetting.ChannelIndex, monitorGroupData.CursorA, ref valueA, ref statusA);
                                monitorGroupData.Provider.GetData(channelSetting.ChannelIndex, monitorGroupData.CursorB, ref valueB, ref statusB);


                                // The status's high byte is the DataStatus code; statusA=0x0300,
                                // for example, gives code 3, and any other code than Normal
                                // replaces the number with a status label.
                                DataStatus dsA = (DataStatus)(Byte)(statusA >> 8);
                                DataStatus dsB = (DataStatus)(Byte)(statusB >> 8);

                                diff = valueB - valueA;



                                // Without auto conversion a Normal value is printed with the tag's
                                // decimal places: decimalPoint 2 builds "F2", so 3.14159 becomes
                                // "3.14". With conversion, DataHelper formats value, status and
                                // unit together.
                                if (!monitorGroupData.DisplaySetting.dimensionAutoConvert)
                                {
                                    if (dsA == DataStatus.Normal)
                                    {
                                        string fmt = String.Format("F{0}", channelSetting.Tag.decimalPoint);

                                        chCursorValueAry.Add(valueA.ToString(fmt));
                                    }
                                    else
                                    {
                                        chCursorValueAry.Add(DataStatusHelper.GetStatusLabel(dsA));
                                    }

                                    if (dsB == DataStatus.Normal)
                                    {
                                        string fmt = String.Format("F{0}", channelSetting.Tag.decimalPoint);

                                        chCursorValueAry.Add(valueB.ToString(fmt));
                                    }
                                    else
                                    {
                                        chCursorValueAry.Add(DataStatusHelper.GetStatusLabel(dsB));
                                    }
                                }
                                else
                                {
                                    chCursorValueAry.Add(DataHelper.ConvertValueToString(valueA, dsA, (int)channelSetting.Tag.decimalPoint, channelSetting.Tag.channelInfo.unit, 1));
                                    chCursorValueAry.Add(DataHelper.ConvertValueToString(valueB, dsB, (int)channelSetting.Tag.decimalPoint, channelSetting.Tag.channelInfo.unit, 1));
                                }


                                // The difference is blanked if either side is not Normal;
                                // otherwise it uses the same F format even when the values above
                                // were auto-converted.
                                if (dsA != DataStatus.Normal || dsB != DataStatus.Normal)
                                {
                                    chCursorValueAry.Add(" ");
                                }
                                else
                                {
                                    string fmt = String.Format("F{0}", channelSetting.Tag.decimalPoint);
                                    chCursorValueAry.Add(diff.ToString(fmt));
                                }

                                cursorChValueAry.Add(chCursorValueAry);
                            }
                        }
                    }
                }
            }
                
        }



        /// <summary>
        /// Writes Statistics&lt;n&gt; for every group; it stays an empty array unless the group is
        /// used and statisticResults has an entry with the same MonitorGroupNo. When a match exists
        /// the array is replaced by one row for each channel result. When statisticResults is null,
        /// every group still gets an empty array so the keys exist.
        /// </summary>
        public void MakeDataStatisticData(List<StatisticResult> statisticResults, LabelMode labelMode, int timeMode)
        {

            if (statisticResults != null && this.setting.MonitorGroupDatas != null)
            {
                for (int j = 0; j < this.setting.MonitorGroupDatas.Count; j++)
                {
                    MonitorGroupData monitorGroupData = this.setting.MonitorGroupDatas[j];

                    Newtonsoft.Json.Linq.JArray statisticChelems = new Newtonsoft.Json.Linq.JArray();
                    this.obj["Statistics" + monitorGroupData.MonitorGroupNo.ToString()] = statisticChelems;


                    if (monitorGroupData.Used)
                    {
                        // Find returns the first result for this group number; later duplicates
                        // are ignored.
                        var sr = statisticResults.Find(s => s.MonitorGroupNo == monitorGroupData.MonitorGroupNo);

                        if (sr != null)
                        {
                            this.obj["Statistics" + sr.MonitorGroupNo.ToString() + "-Cursor" + "A"] = sr.CursorA.ToString();
                            this.obj["Statistics" + sr.MonitorGroupNo.ToString() + "-Cursor" + "B"] = sr.CursorB.ToString();
                            this.obj["Statistics" + sr.MonitorGroupNo.ToString() + "-Cursor Difference"] = (sr.CursorB - sr.CursorA).ToString();

                            // Times come from DataUtility using the result's start or end time,
                            // cursor, interval and the caller's timeMode; the difference is
                            // EndTime minus StartTime, not a cursor-based span.
                            this.obj["Statistics" + sr.MonitorGroupNo.ToString() + "-Time" + "A"] = DataUtility.GetDateTimeStr(sr.StartTime, sr.CursorA, sr.Interval, timeMode);
                            this.obj["Statistics" + sr.MonitorGroupNo.ToString() + "-Time" + "B"] = DataUtility.GetDateTimeStr(sr.EndTime, sr.CursorB, sr.Interval, timeMode);
                            this.obj["Statistics" + sr.MonitorGroupNo.ToString() + "-Time Difference"] = DataUtility.GetTimeSpanStr(sr.EndTime - sr.StartTime);



                            Newtonsoft.Json.Linq.JArray statisticChAry = new Newtonsoft.Json.Linq.JArray();
                            this.obj["Statistics" + monitorGroupData.MonitorGroupNo.ToString()] = statisticChAry;
                            for (int i=0; i < sr.StatisticList.Count; i++)
                            {
                                SChannelStatisticResult csr = sr.StatisticList[i];

                                Newtonsoft.Json.Linq.JArray statisticValueAry = new Newtonsoft.Json.Linq.JArray();

                                string name = csr.TagInfo.GetTagDisplayTitle(monitorGroupData.DisplaySetting.labelMode);
                                if (!string.IsNullOrWhiteSpace(csr.TagInfo.channelInfo.unit))
                                {
                                    name += "(" + csr.TagInfo.channelInfo.unit + ")";
                                }


                                statisticValueAry.Add(name);

                                // Each row always has six cells: the name, then Min, Max, Average,
                                // Max minus Min and RMS, or five "-" when the result is invalid.
                                if (csr.Valid)
                                {
                                    string fmt = String.Format("F{0}", csr.TagInfo.decimalPoint);

                                    statisticValueAry.Add(csr.Min.ToString(fmt));
                                    statisticValueAry.Add(csr.Max.ToString(fmt));
                                    statisticValueAry.Add(csr.Average.ToString(fmt));
                                    statisticValueAry.Add((csr.Max - csr.Min).ToString(fmt));
                                    statisticValueAry.Add(csr.RMS.ToString(fmt));
                                }
                                else
                                {
                                    statisticValueAry.Add("-");
                                    statisticValueAry.Add("-");
                                    statisticValueAry.Add("-");
                                    statisticValueAry.Add("-");
                                    statisticValueAry.Add("-");

                                }

                                statisticChAry.Add(statisticValueAry);
                            }
                        }
                    }
                }
            }
            else if (this.setting.MonitorGroupDatas != null)
            {
                for (int i = 0; i < this.setting.MonitorGroupDatas.Count; i++)
                {
                    Newtonsoft.Json.Linq.JArray statisticChAry = new Newtonsoft.Json.Linq.JArray();
                    int groupNo = this.setting.MonitorGroupDatas[i].MonitorGroupNo;
                    this.obj["Statistics" + groupNo.ToString()] = statisticChAry;
                }
            }
        }



        /// <summary>
        /// Replaces AlarmList with one five-cell row for each alarm: channel label, type, level, on
        /// time and off time. Rows follow the SortedSet's order, and AlarmItem turns each alarm
        /// into text using labelMode and timeMode.
        /// </summary>
        public void MakeAlarmData(SortedSet<AlarmInfo> alarms, LabelMode labelMode, int timeMode)
        {
            Newtonsoft.Json.Linq.JArray alarmAry = new Newtonsoft.Json.Linq.JArray();
            this.obj["AlarmList"] = alarmAry;


            for (int i = 0; i < alarms.Count; i++)
            {
                AlarmItem ai = new AlarmItem(alarms.ElementAt(i), labelMode, timeMode);

                Newtonsoft.Json.Linq.JArray eachAlarmAry = new Newtonsoft.Json.Linq.JArray();

                eachAlarmAry.Add(ai.ChannelLabel);
                eachAlarmAry.Add(ai.AlarmTypeStr);
                eachAlarmAry.Add(ai.AlarmLevel.ToString());
                eachAlarmAry.Add(ai.AlarmOnTimeStr);
                eachAlarmAry.Add(ai.AlarmOffTimeStr);

                alarmAry.Add(eachAlarmAry);

            }
        }


        /// <summary>
        /// Checks that ReportMaker.ReportOutputFilePath can be opened for read and write. If it
        /// cannot, the method returns ReportFileOccupied after finalizing the wrapper. Otherwise
        /// the steps run in order, and each runs only if the one before succeeded: save the JSON,
        /// open and fill the template, update fields, save the .docx, then open the file.
        /// RTFinialize runs on every path, so a new report needs PreMakeReport again.
        /// </summary>
        public ReportErrorCode PostMakeReport()
        {
            var error = ReportErrorCode.None;

            FileInfo fiTemplate = new FileInfo(this.setting.ReportTemplateFilePath);


            string reportDataFilePath = System.IO.Path.Combine(this.setting.ResourceDictionary, this.reportDataFileName);

            try
            {
                if (File.Exists(ReportMaker.ReportOutputFilePath))
                {
                    FileInfo fi = new FileInfo(ReportMaker.ReportOutputFilePath);
                    // Opening an existing file with read-write access throws if another process
                    // holds it, which is how a report still open in an editor is detected before
                    // anything is overwritten.
                    FileStream fs = fi.Open(FileMode.Open, FileAccess.ReadWrite);
                    fs.Close();
                }
            }
            catch (Exception)
            {
                error = ReportErrorCode.ReportFileOccupied;
                ReportWrapper.ReportWrapper.RTFinialize();
            }

            if (error == ReportErrorCode.None)
            {

                var result = this.SaveJsonData(this.root, reportDataFilePath);

                if (result)
                {
                    result = this.ReplaceDoc(reportDataFilePath);
                }

                if (result)
                {
                    try
                    {
                        result = ReportWrapper.ReportWrapper.RTUpdateFields(this.reportHandler);


                        if (result)
                        {
                            result = ReportWrapper.ReportWrapper.RTSaveAsDoc(this.reportHandler, ReportMaker.ReportOutputFilePath);
                        }

                        // RTClose runs even when field updating or saving failed, as long as
                        // ReplaceDoc opened the template.
                        ReportWrapper.ReportWrapper.RTClose(this.reportHandler);


                        if (result)
                        {

                            // Failures when launching the document are swallowed inside
                            // OpenDocFile, so they do not change the result.
                            this.OpenDocFile(ReportMaker.ReportOutputFilePath);

                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        LogWriter.Instance.WriteToLog(ex);
                    }
                }


                ReportWrapper.ReportWrapper.RTFinialize();


                error = result ? ReportErrorCode.None : ReportErrorCode.MakeReportFailed;
            }

            return error;
        }

        /// <summary>
        /// Works like the parameterless overload but writes to reportFolder combined with filePath
        /// and creates the folder if needed. A null or empty folder defaults to Documents and a
        /// null or empty name to "reporttmp.docx". If filePath is absolute, Path.Combine returns it
        /// unchanged and reportFolder is only created.
        /// </summary>
        public ReportErrorCode PostMakeReport(string reportFolder, string filePath)
        {
            if (string.IsNullOrEmpty(reportFolder))
            {
                reportFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            if (string.IsNullOrEmpty(filePath))
            {
                filePath = "reporttmp.docx";
            }

            var fullfilePath = Path.Combine(reportFolder, filePath);

            var error = ReportErrorCode.None;

            FileInfo fiTemplate = new FileInfo(this.setting.ReportTemplateFilePath);


            string reportDataFilePath = System.IO.Path.Combine(this.setting.ResourceDictionary, this.reportDataFileName);

            try
            {
                if (!System.IO.Directory.Exists(reportFolder))
                {
                    // A failure to create the folder lands in the same catch and is reported as
                    // ReportFileOccupied.
                    System.IO.Directory.CreateDirectory(reportFolder);
                }
                

                if (File.Exists(fullfilePath))
                {
                    FileInfo fi = new FileInfo(fullfilePath);
                    FileStream fs = fi.Open(FileMode.Open, FileAccess.ReadWrite);
                    fs.Close();
                }
            }
            catch (Exception)
            {
                error = ReportErrorCode.ReportFileOccupied;
                ReportWrapper.ReportWrapper.RTFinialize();
            }

            if (error == ReportErrorCode.None)
            {

                var result = this.SaveJsonData(this.root, reportDataFilePath);

                if (result)
                {
                    result = this.ReplaceDoc(reportDataFilePath);
                }

                if (result)
                {
                    try
                    {
                        result = ReportWrapper.ReportWrapper.RTUpdateFields(this.reportHandler);


                        if (result)
                        {
                            result = ReportWrapper.ReportWrapper.RTSaveAsDoc(this.reportHandler, fullfilePath);
                        }

                        ReportWrapper.ReportWrapper.RTClose(this.reportHandler);


                        if (result)
                        {

                            this.OpenDocFile(fullfilePath);

                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        LogWriter.Instance.WriteToLog(ex);
                    }
                }


                ReportWrapper.ReportWrapper.RTFinialize();


                error = result ? ReportErrorCode.None : ReportErrorCode.MakeReportFailed;
            }

            return error;
        }

        /// <summary>
        /// Shuts the wrapper down without producing a document, ending a session begun by
        /// PreMakeReport.
        /// </summary>
        public void CloseMaker()
        {
            ReportWrapper.ReportWrapper.RTFinialize();
        }


        /// <summary>
        /// Deletes any old file and then appends, which overwrites it with the indented UTF-8 JSON
        /// that JToken.ToString produces. Returns false and logs the exception if either step
        /// throws.
        /// </summary>
        private bool SaveJsonData(Newtonsoft.Json.Linq.JToken root, string path)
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
            catch(Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }

            return result;

        }


        /// <summary>
        /// Registers the JSON file with the wrapper first, then opens the template with the
        /// "Report" key and resource folder and runs replacement. A zero handle or an exception
        /// counts as failure, and exceptions are logged as a template file error. The handle is
        /// kept in reportHandler for the caller's later wrapper calls.
        /// </summary>
        private bool ReplaceDoc(string reportDataFilePath)
        {

            
            bool result = ReportWrapper.ReportWrapper.RTSetDataFile(reportDataFilePath);

            if (result)
            {
                try
                {
                    this.reportHandler = ReportWrapper.ReportWrapper.RTOpen(this.setting.ReportTemplateFilePath, this.reportJasonKey, this.resourcePath);

                    if (this.reportHandler != IntPtr.Zero)
                    {
                        result = ReportWrapper.ReportWrapper.RTReplace(this.reportHandler, true);
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                    result = false;
                    LogWriter.Instance.WriteToLog(MelviRix.Log.EventLogEntryType.Error, Resource.IDS_ReportTemplateFileError);
                }
            }
            

            return result;
        }


        /// <summary>
        /// Hands an existing path to Process.Start; any exception is ignored, and a missing file is
        /// silently skipped.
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
        /// Maps null and empty to "" so the JSON never holds a null for an info item; any other
        /// text passes through unchanged.
        /// </summary>
        private string FormatStringForReport(string strValue)
        {
            if (strValue == null || strValue.Length <= 0)
            {
                return "";
            }

            return strValue;
        }

        /// <summary>
        /// Linear search over provider.Tags that stops at the first tag whose channel number equals
        /// chNo. With tags numbered 5, 7 and 9, chNo 7 returns the second tag and index 1. With no
        /// match it returns null and index -1.
        /// </summary>
        private TagInfo GetProviderTag(IDataProvider provider, long chNo, out int index)
        {
            index = -1;
            TagInfo retVal = null;

            for (int i=0; i < provider.TagNum && retVal == null; i++)
            {
                if (provider.Tags[i].channelInfo.no == chNo)
                {
                    retVal = provider.Tags[i];
                    index = i;
                }
            }

            return retVal;
        }
    }
}

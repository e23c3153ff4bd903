/*
 * Holds the inputs for one report run: monitor groups, header items, template path, time range and
 * resource folder. The constructor leaves no list or string null.
 */
using System;
using System.Collections.Generic;

namespace MelviRix.Report
{
    public class ReportSetting
    {
        public List<MonitorGroupData> MonitorGroupDatas;
        public List<ReportInfoItem> ReportInfoItems;

        public string ReportTemplateFilePath;
        public DateTime StartTime;
        public DateTime EndTime;
        public string ResourceDictionary;

        public ReportSetting()
        {
            MonitorGroupDatas = new List<MonitorGroupData>();
            ReportInfoItems = new List<ReportInfoItem>();
            ReportTemplateFilePath = "";
            ResourceDictionary = "";
        }
    }
}

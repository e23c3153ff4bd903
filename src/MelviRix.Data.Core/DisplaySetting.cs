using System.Drawing;

namespace MelviRix.Data.Core
{
    /// <summary>
    /// What a channel's label shows.
    /// </summary>
    public enum LabelMode
    {
        ChannelNo,
        TagName,
        ChannelNoAndTagName
    }

    public class WaveSetting
    {
        public bool use;
        public int logicalChNo;
        public Color color;
    }

    public class GroupSetting
    {
        /// <summary>
        /// The sample positions of the two cursors; -1 marks a cursor as unset.
        /// </summary>
        public long cursorA;
        public long cursorB;
        public WaveSetting[] waves;
    }

    public class DisplaySetting
    {
        public GroupSetting[] groups;
        public LabelMode labelMode;
        /// <summary>
        /// Shows values scaled to a metric prefix of their unit, as DataHelper.ConvertValueToString
        /// gives them.
        /// </summary>
        public bool dimensionAutoConvert;
    }
}

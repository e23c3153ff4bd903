namespace MelviRix.Data.Core
{
    /// <summary>
    /// The channel that a tag is measured on.
    /// </summary>
    public struct ChannelInfo
    {
        /// <summary>
        /// The logical channel number, matched against WaveSetting.logicalChNo.
        /// </summary>
        public int no;
        public string unit;
    }

    /// <summary>
    /// A measured quantity of a data provider.
    /// </summary>
    public class TagInfo
    {
        public string name;
        public ChannelInfo channelInfo;
        /// <summary>
        /// The number of decimals that the tag's values are shown with.
        /// </summary>
        public int decimalPoint;
    }
}

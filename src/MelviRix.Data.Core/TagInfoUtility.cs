namespace MelviRix.Data.Core
{
    /// <summary>
    /// Gives the display text of a tag's channel number.
    /// </summary>
    public delegate string ChannelNoConvertHandler(TagInfo tag);

    public static class TagInfoUtility
    {
        /// <summary>
        /// When set, gives the channel number's text in every display title; unset, the plain
        /// number is shown.
        /// </summary>
        public static ChannelNoConvertHandler ChannelNoConvertor;

        /// <summary>
        /// The tag's label as the label mode shows it.
        /// </summary>
        public static string GetTagDisplayTitle(this TagInfo tag, LabelMode labelMode)
        {
            string channelNo = ChannelNoConvertor != null ? ChannelNoConvertor(tag) : tag.channelInfo.no.ToString();
            switch (labelMode)
            {
                case LabelMode.ChannelNo:
                    return channelNo;
                case LabelMode.TagName:
                    return tag.name;
                default:
                    return channelNo + " " + tag.name;
            }
        }
    }
}

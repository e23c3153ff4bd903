namespace MelviRix.Device
{
    public static class ChannelNoHelper
    {
        /// <summary>
        /// The channel number's display text: 1 gives "CH001".
        /// </summary>
        public static string Convert(uint channelNo)
        {
            return "CH" + channelNo.ToString("000");
        }
    }
}

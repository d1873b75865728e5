using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public partial class OutlookGroups
    {
        /// <summary>
        /// Packs a colour the way the host keeps group colours, the same form as OutlookCalendar.Color.
        /// </summary>
        private static int Color(int r, int g, int b)
        {
            return ColorHelper.FromRgb((byte)r, (byte)g, (byte)b);
        }
    }
}

/*
 * Holds one calendar chosen for import: its display name, group color and Outlook folder entry ID,
 * where a null ID makes GetEvents read the default folder.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendar
    {
        private string name;
        private int color;
        private string outlookCalendarId;

        public string Name { get { return this.name; } set { this.name = value;} }
        public int Color { get { return this.color; } set { this.color = value;} }
        public string OutlookCalendarId { get { return this.outlookCalendarId; } set {this.outlookCalendarId = value; } }
    }
}

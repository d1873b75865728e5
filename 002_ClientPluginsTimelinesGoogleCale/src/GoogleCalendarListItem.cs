using System.ComponentModel;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// A calendar of the signed-in account, as offered in the wizard's calendar list.
    /// </summary>
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool selected;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Google calendar id.
        /// </summary>
        public string CalendarId { get; set; }

        /// <summary>
        /// Calendar name.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Whether the calendar is shown on the timeline.
        /// </summary>
        public bool Selected
        {
            get => this.selected;
            set
            {
                this.selected = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Selected)));
            }
        }
    }
}

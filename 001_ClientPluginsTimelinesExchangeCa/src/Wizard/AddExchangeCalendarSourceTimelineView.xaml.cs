/*
 * Code-behind for the add-source wizard view; it only builds the component tree defined in markup.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            this.InitializeComponent();
        }
    }
}

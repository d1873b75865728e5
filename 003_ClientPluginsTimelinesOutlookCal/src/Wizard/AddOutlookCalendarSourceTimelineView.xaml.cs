/*
 * Code-behind for a XAML view that adds no logic beyond loading its markup.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public partial class AddOutlookCalendarSourceTimelineView : ViewControl
	{
		public AddOutlookCalendarSourceTimelineView()
		{
			// Builds the controls declared in the paired XAML file.
			InitializeComponent();
		}
	}
}

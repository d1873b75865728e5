/*
 * Lets the user pick which Outlook calendar folders feed a calendar timeline, then creates or
 * updates that timeline when the wizard advances. OnViewLoaded fills OutlookCalendars with one
 * checkable item per folder from OutlookCalendarImporter. When State.Timeline holds an existing
 * timeline, it also restores that timeline's checked folders, title, interval and category
 * setting. CanMoveToNextPage runs ValidateAndSaveTimeline on the application dispatcher, which
 * replaces an unusable interval before calling SaveTimeline. SaveTimeline turns the checked items
 * into OutlookCalendar records, fills the timeline, loads its events and records it in State as
 * new or changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Pairs one calendar folder with a checkbox state for binding; each setter raises
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;
        private OutlookCalendarFolder outlookCalendarFolder;

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get
            {
                return outlookCalendarFolder;
            }
            set
            {
                if (outlookCalendarFolder == value)
                {
                    return;
                }
                outlookCalendarFolder = value;
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty delegate, so the event has a handler even before any subscriber
        /// attaches.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }

    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        /// <summary>
        /// Held as text because it comes from an input field; the text counts seconds and is parsed
        /// in SaveTimeline.
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get
            {
                return updateInterval;
            }
            set
            {
                if (updateInterval == value)
                {
                    return;
                }
                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title == value)
                {
                    return;
                }
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get
            {
                return outlookCalendars;
            }
            set
            {
                if (outlookCalendars == value)
                {
                    return;
                }
                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get
            {
                return connectionStatusVisible;
            }
            set
            {
                if (connectionStatusVisible == value)
                {
                    return;
                }
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error == value)
                {
                    return;
                }
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Has no backing field and raises no notification itself, so OnViewLoaded raises
        /// MultipleCalendars by hand after replacing OutlookCalendars. A null list yields null &gt;
        /// 1, which is false.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars?.Count() > 1;

        public bool UseCategories
        {
            get
            {
                return useCategories;
            }
            set
            {
                if (useCategories == value)
                {
                    return;
                }
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            // The title and the error notification text start out as the same resource string.
            ErrorNotificationText = ClientResources.ResourceManager.GetString("OutlookCalendarError_Action_AddTimelineSource");
            Title = ClientResources.ResourceManager.GetString("OutlookCalendarError_Action_AddTimelineSource");
            UpdateInterval = OutlookCalendarTimeline.DefaultUpdateInterval;
            HelpUrl = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // The list is rebuilt on every load, so checks made before a reload are discarded.
            var items = OutlookCalendarImporter.GetAllCalendarFolders().Select(folder => new OutlookCalendarModelItem { OutlookCalendarFolder = folder }).ToList();

            OutlookCalendars = items;

            // A lone folder is pre-checked, so SaveTimeline has a selection without any user
            // action.
            if (OutlookCalendars.Count() == 1)
            {
                var item = OutlookCalendars.ElementAt(0);
                item.IsChecked = true;
            }

            if (State.Timeline != null)
            {
                // Saved calendars are matched to folders by name here, so every folder whose name
                // appears in the timeline is checked.
                OutlookCalendars.Where(IsInTimeline).Each(i => i.IsChecked = true);
                Title = string.IsNullOrEmpty(State.Timeline.Title) ? ClientResources.ResourceManager.GetString("OutlookCalendarError_Action_AddTimelineSource") : State.Timeline.Title;

                // Converts the stored TimeSpan back to seconds text. A five-minute interval shows
                // "300", while a fractional value such as "90.5" fails int.TryParse later and is
                // reset to the default.
                UpdateInterval = State.Timeline.UpdateInterval.TotalSeconds.ToString();
                // The cast requires State.Timeline to be an OutlookCalendarTimeline; any other
                // type throws InvalidCastException.
                UseCategories = ((OutlookCalendarTimeline)State.Timeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The work is queued through Task.Run, but Dispatcher.Invoke runs validation on the UI
            // thread because it writes bound properties. The task completes with the save result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke<bool>(ValidateAndSaveTimeline));
        }

        /// <summary>
        /// When editing, returns the color of the saved calendar with the same id. Otherwise it
        /// returns a fixed color built from three ConstantTable entries.
        /// </summary>
        private int GetCalendarColor(string id)
        {
            if (State.Timeline != null)
            {
                // Colors are matched by folder id, so two calendars with the same name keep their own.
                var calendar = ((OutlookCalendarTimeline)State.Timeline).OutlookCalendars.SingleOrDefault(c => c.OutlookCalendarId == id);
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }

            // Every calendar with no saved match gets this same color.
            return ColorHelper.FromRgb((byte)ConstantTable.GetInt(3), (byte)ConstantTable.GetInt(4), (byte)ConstantTable.GetInt(5));
        }

        private bool SaveTimeline()
        {
            try
            {
                var calendars = OutlookCalendars.Where(i => i.IsChecked).Select(CreateCalendar).ToList();

                // An empty selection returns false without setting Error, so the page shows the
                // connection status with whatever Error held before.
                if (calendars.Count() == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (State.Timeline == null)
                {
                    // New timelines come from the factory. Existing ones are changed in place, so
                    // their identity stays the same.
                    timeline = (OutlookCalendarTimeline)timelineFactory.CreateTimeline(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.TimelineTypeName);
                    timeline.SourceTypeName = OutlookCalendarLoaderPlugin.TimelineTypeName;
                }
                else
                {
                    timeline = (OutlookCalendarTimeline)State.Timeline;
                }

                timeline.Title = !string.IsNullOrEmpty(Title) ? Title : ClientResources.ResourceManager.GetString("OutlookCalendarError_Action_AddTimelineSource");
                // An empty interval falls back to a ConstantTable value. int.Parse throws on
                // non-numeric text, which ValidateAndSaveTimeline replaces beforehand; any throw
                // lands in the catch below.
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? ConstantTable.GetInt(77) : int.Parse(UpdateInterval));
                timeline.OutlookCalendars = calendars;
                timeline.UseCategories = UseCategories;
                // The category color scheme is cleared on every save, even when categories stay
                // enabled.
                timeline.CategoriesColorScheme = "";

                // Loads events from now to now plus a ConstantTable number of days. Groups and
                // activities are created through the entity factory bound to this timeline.
                // Exceptions from the import are caught below.
                OutlookCalendarImporter.GetEvents(
                    calendars,
                    UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    new DateTimeOffset(Clock.Now).DateTime,
                    new DateTimeOffset(Clock.Now).AddDays(ConstantTable.GetDouble(0)).DateTime);

                // Uses the same null test as at the start of the method to decide whether the
                // timeline is recorded as new or as changed.
                if (State.Timeline == null)
                {
                    State.NewTimelines.Add(timeline);
                }
                else
                {
                    State.ChangedTimelines.Add(timeline);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception is kept for display, and false keeps the wizard on this page.
                Error = ex;
                return false;
            }
        }

        /// <summary>
        /// Returning null together with IsLastPage marks this as the wizard's final page.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;

        private bool IsInTimeline(OutlookCalendarModelItem item)
        {
            // Requires a non-null State.Timeline; OnViewLoaded calls this only inside its null
            // check.
            return ((OutlookCalendarTimeline)State.Timeline).OutlookCalendars.Any(c => c.Name == item.OutlookCalendarFolder.Name);
        }

        private bool ValidateAndSaveTimeline()
        {
            int interval;
            // For example, "" or "abc" is replaced with the default, while "-5" parses and is
            // kept.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out interval))
            {
                UpdateInterval = OutlookCalendarTimeline.DefaultUpdateInterval;
            }

            if (SaveTimeline())
            {
                return true;
            }

            // The status area is shown on every failed save, including an empty selection.
            ConnectionStatusVisible = true;
            return false;
        }

        /// <summary>
        /// Id and Name are copied from the folder. The color is taken from the saved calendar
        /// when there is one.
        /// </summary>
        private OutlookCalendar CreateCalendar(OutlookCalendarModelItem item)
        {
            var calendar = new OutlookCalendar();
            calendar.OutlookCalendarId = item.OutlookCalendarFolder.Id;
            calendar.Name = item.OutlookCalendarFolder.Name;
            calendar.Color = GetCalendarColor(item.OutlookCalendarFolder.Id);
            return calendar;
        }
    }
}

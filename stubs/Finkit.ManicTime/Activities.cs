// Stand-in for the host time tracker's activity SDK (groups, activities, folders, the day-view loader
// and activity fetcher contracts): only the members the calendar plug-ins call.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins.Groups
{
    /// <summary>What activities are grouped (and coloured) by.</summary>
    public class Group
    {
        /// <summary>The id the source gives the group.</summary>
        public string EntityId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public string Description { get; set; }
        /// <summary>Packed colour, as ColorHelper.FromRgb makes it.</summary>
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    /// <summary>One stretch of time on a timeline.</summary>
    public class Activity
    {
        /// <summary>The id the source gives the activity.</summary>
        public string EntityId { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool PartiallyVisible { get; set; }
        public Groups.Group Group { get; set; }
    }

    /// <summary>An activity that belongs to one group.</summary>
    public class SingleGroupActivity : Activity
    {
        public SingleGroupActivity(Groups.Group group = null)
        {
            Group = group;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    /// <summary>A folder of the day view; the calendar plug-ins report none.</summary>
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    /// <summary>What a source loads for one timeline of the day view.</summary>
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public IEnumerable<Activity> Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    /// <summary>Loads a source's activities for the day view between two local times; reports through the callback.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Yields a timeline's activities for search and browsing; days are day numbers (DateHelper).</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into plugin
 * activities, and lists the folders that can be chosen as calendars. GetEvents attaches to Outlook
 * or creates it, builds one group per Outlook category, then for each configured calendar
 * restricts the items to the requested window. It clips every overlapping item to the window and
 * assigns a group, either by category or by lower-cased subject. GetAllCalendarFolders walks the
 * folder tree through the recursive AddFolders. Every member access goes through InvokeMember, and
 * COM objects are handed to Release once the code is done with them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        public static Activity[] GetEvents( List<OutlookCalendar> outlookCalendars, bool useCategories, 
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to)
        {
            // Declared outside the try so the finally block can release whichever Outlook instance
            // was obtained.
            object outlook = null;
            try
            {
                try
                {
                    // GetActiveObject is tried twice when the first call throws
                    // FileNotFoundException. A COMException or NotImplementedException from either
                    // try falls through to CreateObject, and any other exception leaves GetEvents.
                    try
                    {
                        outlook = Marshal.GetActiveObject("Outlook.Application");
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        outlook = Marshal.GetActiveObject("Outlook.Application");
                    }
                }
                catch (Exception e) when (e is COMException || e is NotImplementedException)
                {
                    outlook = Interaction.CreateObject("Outlook.Application");
                }

                // The session serves folder lookups by entry ID, and the MAPI namespace serves the
                // default folder and the category list.
                var session = InvokeMember(outlook, "Session", BindingFlags.GetProperty);
                var events = new List<Activity>();
                var outlookGroups = new OutlookGroups();

                var ns = InvokeMember(outlook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");

                // Categories are optional: a COMException while listing them is swallowed,
                // outlookGroups keeps no category groups, and the import goes on.
                try
                {
                    var categories = (System.Collections.IEnumerable)InvokeMember(ns, "Categories", BindingFlags.GetProperty);
                    foreach (var category in categories)
                    {
                        // Each category becomes a group whose DisplayName, DisplayKey and EntityId
                        // are all the category name, with the Outlook color index mapped through
                        // MapOutlookColorToColor.
                        var group = getNewGroup();
                        group.DisplayName = Convert.ToString(InvokeMember(category, "Name", BindingFlags.GetProperty));
                        group.DisplayKey = group.DisplayName;
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)InvokeMember(category, "Color", BindingFlags.GetProperty));
                        group.EntityId = group.DisplayName;
                        outlookGroups.Add(group);
                    }
                    Release(categories);
                }
                catch (COMException)
                {
                }

                // Only appointments that overlap the window pass this filter. The dates are
                // formatted month-first with literal slashes, e.g. 03/07/2024 14:05:00, whatever
                // the current culture is.
                var dateFilter = string.Format("[StartDate] <= \"{0}\" AND [EndDate] >= \"{1}\"", to.ToString(@"MM\/dd\/yyyy HH:mm:ss"), from.ToString(@"MM\/dd\/yyyy HH:mm:ss"));

                foreach (var outlookCalendar in outlookCalendars)
                {
                    // A calendar without an ID is read from the namespace's default folder chosen
                    // by the value 9. Otherwise the folder is looked up through the session by its
                    // entry ID.
                    var folder = outlookCalendar.OutlookCalendarId == null
                        ? InvokeMember(ns, "GetDefaultFolder", BindingFlags.InvokeMethod, 9)
                        : InvokeMember(session, "GetFolderFromID", BindingFlags.InvokeMethod, outlookCalendar.OutlookCalendarId);
                    var calendarItems = InvokeMember(folder, "Items", BindingFlags.InvokeMethod, null);

                    // The calendar's own group carries its configured color and name, and its
                    // EntityId is null for the default calendar. It is set as the default group of
                    // outlookGroups before any appointment of this calendar is looked up.
                    var calendarGroup = getNewGroup();
                    calendarGroup.Color = outlookCalendar.Color;
                    calendarGroup.DisplayName = outlookCalendar.Name;
                    calendarGroup.DisplayKey = calendarGroup.DisplayName;
                    calendarGroup.EntityId = outlookCalendar.OutlookCalendarId;
                    outlookGroups.SetDefaultGroup(calendarGroup);

                    // The items are sorted by [Start] and IncludeRecurrences is set before
                    // Restrict. This lets Outlook expand recurring appointments into separate
                    // occurrences, returned in ascending start order.
                    InvokeMember(calendarItems, "Sort", BindingFlags.InvokeMethod, "[Start]", false);
                    InvokeMember(calendarItems, "IncludeRecurrences", BindingFlags.SetProperty, true);
                    var appointments = InvokeMember(calendarItems, "Restrict", BindingFlags.InvokeMethod, dateFilter);

                    // GetFirst and GetNext walk the restricted collection until a null item ends
                    // the loop.
                    var appointment = InvokeMember(appointments, "GetFirst", BindingFlags.InvokeMethod, null);
                    // Subject groups are kept per calendar and keyed by the lower-cased subject.
                    // "Standup" and "standup" share one group named after the first spelling seen,
                    // while the same subject in two calendars gets two groups.
                    var subjectGroups = new Dictionary<string, Group>();
                    while (appointment != null)
                    {
                        var startDate = (DateTime)InvokeMember(appointment, "Start", BindingFlags.GetProperty, null);
                        var endDate = (DateTime)InvokeMember(appointment, "End", BindingFlags.GetProperty, null);

                        // An item, or an occurrence of a recurring one, is kept only if it overlaps
                        // the window and has a positive length; zero-length or inverted items are dropped.
                        var isInRange = startDate <= to && endDate >= from && startDate < endDate;
                        if (isInRange)
                        {
                            // Convert.ToString turns a null property value into an empty string,
                            // so subject.ToLower below cannot meet null.
                            var subject = Convert.ToString(InvokeMember(appointment, "Subject", BindingFlags.GetProperty, null));
                            var location = Convert.ToString(InvokeMember(appointment, "Location", BindingFlags.GetProperty, null));
                            var itemId = Convert.ToString(InvokeMember(appointment, "EntryID", BindingFlags.GetProperty, null));
                            var body = Convert.ToString(InvokeMember(appointment, "Body", BindingFlags.GetProperty, null));

                            var evnt = getNewActivity();
                            evnt.EntityId = itemId;
                            // For example, subject "Review" with location "Room 2" gives "Review
                            // (Room 2)", and an empty location gives just "Review".
                            evnt.Title = subject + (string.IsNullOrEmpty(location) ? "" : " (" + location + ")");
                            var appointmentCategories = Convert.ToString(InvokeMember(appointment, "Categories", BindingFlags.GetProperty, null));

                            if (useCategories)
                            {
                                // With categories on, the group comes from the raw Categories
                                // string of the appointment, resolved by OutlookGroups.
                                evnt.Group = outlookGroups.GetGroup(appointmentCategories);
                            }
                            else
                            {
                                if (!subjectGroups.ContainsKey(subject.ToLower()))
                                {
                                    var newGroup = getNewGroup();
                                    newGroup.DisplayName = subject;
                                    newGroup.DisplayKey = newGroup.DisplayName;
                                    // The group color is taken from the subject's hash code, so it
                                    // does not come from Outlook at all.
                                    newGroup.Color = subject.GetHashCode();
                                    newGroup.EntityId = subject;
                                    subjectGroups[subject.ToLower()] = newGroup;
                                }
                                evnt.Group = subjectGroups[subject.ToLower()];
                            }

                            evnt.Notes = body;
                            // Times are clipped to the window. With from at 9:00 and an
                            // appointment from 8:30 to 9:30, the activity runs from 9:00 to 9:30.
                            evnt.StartDate = (from > startDate ? from : startDate);
                            evnt.EndDate = (to < endDate ? to : endDate);
                            events.Add(evnt);
                        }

                        // Each appointment is released before GetNext fetches the following one.
                        Release(appointment);
                        appointment = InvokeMember(appointments, "GetNext", BindingFlags.InvokeMethod, null);
                    }
                    Release(appointments);
                    Release(calendarItems);
                    Release(folder);
                }

                Release(ns);
                Release(session);
                return events.ToArray();
            }
            finally
            {
                // Runs on success and on failure, so the Outlook application object is released
                // either way.
                if (outlook != null)
                {
                    Release(outlook);
                }
            }
        }

        /// <summary>
        /// Always starts or attaches through CreateObject, unlike GetEvents, and returns every
        /// folder whose default item type is appointments.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object outlook = null;
            try
            {
                outlook = Interaction.CreateObject("Outlook.Application");
                var session = InvokeMember(outlook, "Session", BindingFlags.GetProperty);
                var folders = InvokeMember(session, "Folders", BindingFlags.GetProperty);

                var outlookCalendars = new List<OutlookCalendarFolder>();
                // The walk starts at the top-level folders with an empty parent path and level 0.
                AddFolders(outlookCalendars, "", folders, 0);
                Release(session);
                Release(folders);
                return outlookCalendars;
            }
            finally
            {
                if (outlook != null)
                {
                    Release(outlook);
                }
            }
        }

        /// <summary>
        /// Walks one folder collection depth-first and adds every folder whose DefaultItemType is
        /// appointments, named by its backslash-joined path, e.g. "Mailbox\Calendar\Team".
        /// </summary>
        static void AddFolders(List<OutlookCalendarFolder> outlookCalendars, string parent, object folders, int level)
        {
            var subFolder = InvokeMember(folders, "GetFirst", BindingFlags.InvokeMethod, null);
            while (subFolder != null)
            {
                // Any failure on one folder skips that folder and its subtree. The finally block
                // still releases it and moves to the next sibling.
                try
                {
                    var type = InvokeMember(subFolder, "DefaultItemType", BindingFlags.GetProperty);
                    var name = InvokeMember(subFolder, "Name", BindingFlags.GetProperty);
                    var folderName = (String.IsNullOrEmpty(parent))
                        ? Convert.ToString(name)
                        : parent + @"\" + name;
                    const int olAppointmentItem = 1;
                    if ((int) type == olAppointmentItem)
                    {
                        var entryId = InvokeMember(subFolder, "EntryID", BindingFlags.GetProperty);
                        outlookCalendars.Add(
                            new OutlookCalendarFolder
                            {
                                Name = folderName,
                                Id = Convert.ToString(entryId)
                            });
                    }

                    var subFolders = InvokeMember(subFolder, "Folders", BindingFlags.GetProperty);
                    // The code always descends through folders at levels 0 and 1. Below that it
                    // only descends into calendar folders, so calendars nested under other kinds
                    // of folders at level 2 or deeper are not found.
                    if ((int) type == olAppointmentItem || level <= 1)
                    {
                        AddFolders(outlookCalendars, folderName, subFolders, level + 1);
                    }
                    Release(subFolders);
                }
                catch (Exception exception)
                {
                    //keep looking for other folders, in error case:
                }
                finally
                {
                    Release(subFolder);
                    // Advancing inside finally keeps the loop moving even after a folder threw.
                    subFolder = InvokeMember(folders, "GetNext", BindingFlags.InvokeMethod, null);
                }
            }
        }

        /// <summary>
        /// Releases a COM object; a managed object (the stand-in under Mono) has nothing to release.
        /// </summary>
        private static void Release(object o)
        {
            // Only runtime-callable COM wrappers are released; null or ordinary managed objects
            // are left alone.
            if (o != null && Marshal.IsComObject(o)) Marshal.ReleaseComObject(o);
        }

        private static object InvokeMember(object target, string name, BindingFlags bindingFlags, params object[] args)
        {
            // Late binding through Type.InvokeMember with the default binder. The target must not
            // be null, since GetType is called on it.
            return target.GetType().InvokeMember(name, bindingFlags, null, target, args);
        }
    }
}

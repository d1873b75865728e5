/*
 * Lists the named date ranges a timesheet source can select, with fixed numbers 0 to 13.
 * Serializable marks the enum for .NET serialization.
 */
using System;
using System.ComponentModel;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    [Serializable]
    public enum SourceDateRangeType
    {
        /// <summary>
        /// Stored or serialized numbers keep their meaning because each value is pinned explicitly
        /// rather than following member order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        Today = 0,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Week = 1,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Month = 2,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Year = 3,
        [EditorBrowsable(EditorBrowsableState.Always)]
        WeekToDate = 4,
        [EditorBrowsable(EditorBrowsableState.Always)]
        MonthToDate = 5,
        [EditorBrowsable(EditorBrowsableState.Always)]
        YearToDate = 6,
        [EditorBrowsable(EditorBrowsableState.Always)]
        PreviousWeek = 7,
        [EditorBrowsable(EditorBrowsableState.Always)]
        PreviousMonth = 8,
        [EditorBrowsable(EditorBrowsableState.Always)]
        PreviousYear = 9,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Last7Days = 10,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Last30Days = 11,
        [EditorBrowsable(EditorBrowsableState.Always)]
        LastYear = 12,
        [EditorBrowsable(EditorBrowsableState.Always)]
        Custom = 13,
        /// <summary>
        /// MaxRange has no explicit number and follows Custom, so it is 14. Unlike every other
        /// value, it is hidden from editor member lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        MaxRange
    }
}

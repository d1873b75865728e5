// Stand-in for the Exchange web-service schema types that the Exchange calendar plug-in uses: the calendar
// view of a request and the calendar items of its answer, with the members the plug-in reads.
using System;

namespace Finkit.ManicTime.Client.Exchange365WebService
{
    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int MaxEntriesReturned { get; set; }

        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class CalendarItemType
    {
        public ItemIdType ItemId { get; set; }

        public string Subject { get; set; }

        public string Location { get; set; }

        public DateTime Start { get; set; }

        public bool StartSpecified { get; set; }

        public DateTime End { get; set; }

        public bool EndSpecified { get; set; }

        public bool IsAllDayEvent { get; set; }

        public bool IsAllDayEventSpecified { get; set; }
    }
}

// Stand-in for desktop Outlook's object model, reached late-bound by ProgId "Outlook.Application"
// (DESIGN.md decision 7). It answers the calls the Outlook calendar plug-in makes, with the member
// kinds it uses them as, over a local JSON store: the file that the environment variable
// OUTLOOK_STORE names (see stubs/Outlook/sample-store.json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Outlook
{
    [ComVisible(true)]
    [ProgId("Outlook.Application")]
    public class Application
    {
        public const string StoreVariable = "OUTLOOK_STORE";

        private NameSpace session;

        /// <summary>The store, read when first asked for (an error in the constructor would only show as "cannot create").</summary>
        public NameSpace Session
        {
            get
            {
                if (session != null)
                    return session;
                var path = Environment.GetEnvironmentVariable(StoreVariable);
                if (string.IsNullOrEmpty(path))
                    throw new InvalidOperationException("Set " + StoreVariable + " to the Outlook store file.");
                return session = JsonConvert.DeserializeObject<NameSpace>(File.ReadAllText(path));
            }
        }

        public NameSpace GetNamespace(string type) => Session;
    }

    public class NameSpace
    {
        private const int CalendarFolder = 9;
        private const int AppointmentItem = 1;

        [JsonProperty("categories")]
        public List<Category> Categories { get; set; } = new List<Category>();

        [JsonProperty("folders")]
        public Folders Folders { get; set; } = new Folders();

        /// <summary>The first calendar folder of the store, for the calendar folder type (9).</summary>
        public Folder GetDefaultFolder(int folderType)
        {
            if (folderType != CalendarFolder)
                throw new ArgumentException("The stand-in keeps only calendar folders as default folders.");
            return All(Folders).FirstOrDefault(f => f.DefaultItemType == AppointmentItem)
                ?? throw new InvalidOperationException("The store has no calendar folder.");
        }

        public Folder GetFolderFromID(string entryId) =>
            All(Folders).FirstOrDefault(f => f.EntryID == entryId) ?? throw new ArgumentException("No folder has the entry id " + entryId);

        private static IEnumerable<Folder> All(IEnumerable<Folder> folders) =>
            folders.SelectMany(f => new[] { f }.Concat(All(f.Folders)));
    }

    public class Category
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>Outlook's category colour index.</summary>
        [JsonProperty("color")]
        public int Color { get; set; }
    }

    /// <summary>A folder collection, walked with GetFirst and GetNext.</summary>
    public class Folders : List<Folder>
    {
        private int position;

        public Folder GetFirst()
        {
            position = 0;
            return GetNext();
        }

        public Folder GetNext() => position < Count ? this[position++] : null;
    }

    public class Folder
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("entryId")]
        public string EntryID { get; set; }

        /// <summary>1 for appointments (calendar folders), 0 for mail.</summary>
        [JsonProperty("defaultItemType")]
        public int DefaultItemType { get; set; }

        [JsonProperty("folders")]
        public Folders Folders { get; set; } = new Folders();

        [JsonProperty("appointments")]
        public List<AppointmentItem> Appointments { get; set; } = new List<AppointmentItem>();

        /// <summary>The plug-in calls Items as a method.</summary>
        public Items Items() => new Items(Appointments);
    }

    public class Items
    {
        private static readonly Regex Condition = new Regex(@"^\s*\[(\w+)\]\s*(<=|>=|<|>|=)\s*""([^""]*)""\s*$");
        private List<AppointmentItem> items;
        private int position;

        public Items(IEnumerable<AppointmentItem> items)
        {
            this.items = items.ToList();
        }

        /// <summary>Stored only: the store keeps each occurrence of a recurring meeting as an appointment of its own.</summary>
        public bool IncludeRecurrences { get; set; }

        public void Sort(string property, bool descending)
        {
            Func<AppointmentItem, object> key = a => Value(a, property.Trim('[', ']'));
            items = (descending ? items.OrderByDescending(key) : items.OrderBy(key)).ToList();
        }

        /// <summary>The items that meet every condition of a filter such as [StartDate] &lt;= "12/15/2026 00:00:00" AND [EndDate] &gt;= "12/14/2026 00:00:00".</summary>
        public Items Restrict(string filter)
        {
            var result = items;
            foreach (var part in Regex.Split(filter, @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                var match = Condition.Match(part);
                if (!match.Success)
                    throw new ArgumentException("The condition is not valid: " + part);
                var property = match.Groups[1].Value;
                var op = match.Groups[2].Value;
                var date = DateTime.ParseExact(match.Groups[3].Value, @"MM\/dd\/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                result = result.Where(a => Compare((DateTime)Value(a, property), op, date)).ToList();
            }
            return new Items(result);
        }

        public AppointmentItem GetFirst()
        {
            position = 0;
            return GetNext();
        }

        public AppointmentItem GetNext() => position < items.Count ? items[position++] : null;

        /// <summary>A date property of an appointment; [StartDate] and [EndDate] are taken as its start and end.</summary>
        private static object Value(AppointmentItem item, string property)
        {
            switch (property)
            {
                case "Start":
                case "StartDate":
                    return item.Start;
                case "End":
                case "EndDate":
                    return item.End;
                default:
                    throw new ArgumentException("The stand-in filters and sorts on dates only, not on " + property);
            }
        }

        private static bool Compare(DateTime value, string op, DateTime date)
        {
            switch (op)
            {
                case "<=": return value <= date;
                case ">=": return value >= date;
                case "<": return value < date;
                case ">": return value > date;
                default: return value == date;
            }
        }
    }

    public class AppointmentItem
    {
        [JsonProperty("entryId")]
        public string EntryID { get; set; }

        [JsonProperty("start")]
        public DateTime Start { get; set; }

        [JsonProperty("end")]
        public DateTime End { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>Comma-separated category names.</summary>
        [JsonProperty("categories")]
        public string Categories { get; set; }

        [JsonProperty("isRecurring")]
        public bool IsRecurring { get; set; }
    }
}

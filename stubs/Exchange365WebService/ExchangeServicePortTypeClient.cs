// Stand-in for the Exchange web-service client (Finkit.ManicTime.Client.Exchange365WebService) with only
// the members the Exchange calendar plug-in calls. There is no network and the binding and address it is
// given are not used: GetCalendarItems does the server's work over a local JSON store, the file named by
// the environment variable EXCHANGE_CALENDAR_STORE. It checks the user name and password of the client
// credentials (a wrong pair is refused as the server refuses Basic authentication), and returns the items
// of that mailbox that overlap the view's range, earliest first, at most MaxEntriesReturned when that is
// specified. Store: {"mailboxes":[{"username","password","items":[{"id","subject","location","start",
// "end","isAllDayEvent"}]}]}, times as ISO 8601 with an offset; items come back in UTC, as the server sends them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Client.Exchange365WebService
{
    public class ExchangeServicePortTypeClient
    {
        /// <summary>The environment variable that names the store file.</summary>
        public const string StoreVariable = "EXCHANGE_CALENDAR_STORE";

        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
        {
        }

        public ClientCredentials ClientCredentials { get; } = new ClientCredentials();

        public IEnumerable<CalendarItemType> GetCalendarItems(CalendarViewType view)
        {
            var path = Environment.GetEnvironmentVariable(StoreVariable)
                ?? throw new InvalidOperationException("Set " + StoreVariable + " to the Exchange calendar store file.");
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path), new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });
            var credentials = ClientCredentials.UserName;
            var mailbox = store.Mailboxes.FirstOrDefault(m => string.Equals(m.Username, credentials.UserName, StringComparison.OrdinalIgnoreCase) && m.Password == credentials.Password)
                ?? throw new MessageSecurityException("The HTTP request is unauthorized with client authentication scheme 'Basic'. The authentication header received from the server was 'Basic Realm=\"\"'.");
            var start = view.StartDate.ToUniversalTime();
            var end = view.EndDate.ToUniversalTime();
            var items = mailbox.Items.Where(i => i.Start < end && i.End > start).OrderBy(i => i.Start);
            return (view.MaxEntriesReturnedSpecified ? items.Take(view.MaxEntriesReturned) : items)
                .Select(i => new CalendarItemType
                {
                    ItemId = new ItemIdType { Id = i.Id },
                    Subject = i.Subject,
                    Location = i.Location,
                    Start = i.Start,
                    StartSpecified = true,
                    End = i.End,
                    EndSpecified = true,
                    IsAllDayEvent = i.IsAllDayEvent,
                    IsAllDayEventSpecified = true
                }).ToArray();
        }

        /// <summary>There is no channel to close or abort here.</summary>
        public void Close()
        {
        }

        public void Abort()
        {
        }

        private class Store
        {
            [JsonProperty("mailboxes")]
            public List<StoreMailbox> Mailboxes { get; set; }
        }

        private class StoreMailbox
        {
            [JsonProperty("username")]
            public string Username { get; set; }

            [JsonProperty("password")]
            public string Password { get; set; }

            [JsonProperty("items")]
            public List<StoreItem> Items { get; set; }
        }

        private class StoreItem
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("subject")]
            public string Subject { get; set; }

            [JsonProperty("location")]
            public string Location { get; set; }

            [JsonProperty("start")]
            public DateTime Start { get; set; }

            [JsonProperty("end")]
            public DateTime End { get; set; }

            [JsonProperty("isAllDayEvent")]
            public bool IsAllDayEvent { get; set; }
        }
    }
}

/*
 * Fetches calendar items between two times from the Exchange Online web service, signing in with
 * basic authentication under HTTPS transport security. A new client is built for each call from
 * the given username and password, and the request asks for at most 100 entries in the range.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Finkit.ManicTime.Client.Exchange365WebService;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarService
    {
        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            var binding = new BasicHttpBinding();
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            var endpoint = new EndpointAddress(url);
            var service = new ExchangeServicePortTypeClient(binding, endpoint);
            service.ClientCredentials.UserName.UserName = username;
            service.ClientCredentials.UserName.Password = password;

            // MaxEntriesReturned only reaches the request because MaxEntriesReturnedSpecified is
            // set; with that flag false the serializer leaves the limit out.
            var request = new CalendarViewType
            {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = 100,
                MaxEntriesReturnedSpecified = true
            };

            // The client is closed once the items are read, or aborted when the call fails, so no
            // channel stays open between the periodic updates.
            try
            {
                var items = service.GetCalendarItems(request);
                service.Close();
                return items;
            }
            catch
            {
                service.Abort();
                throw;
            }
        }
    }
}

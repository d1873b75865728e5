/*
 * Reads the serialized text of an Exchange conversation history calls timeline and copies the
 * sender's display address and display name from its nested conversation history data into a new
 * property dictionary.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeCalendar.Dto;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.OutlookCalendar;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.ExchangeConversationHistoryCalls
{
    public static class ExchangeConversationHistoryCallsHelper
    {
        public static bool MigrateTargetValues(string textData, out Dictionary<string, object> properties)
        {
            var data = ExchangeConversationHistoryCallsTextData.Deserialize(textData);

            properties = new Dictionary<string, object>();
            properties["SenderDisplayAddress"] = data.ExchangeConversationHistoryTextData.SenderDisplayAddress;
            properties["SenderDisplayName"] = data.ExchangeConversationHistoryTextData.SenderDisplayName;

            // Always reports success; an exception thrown while deserializing is not caught here
            // and reaches the caller.
            return true;
        }
    }
}

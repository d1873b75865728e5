using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.ExchangeConversationHistoryCalls.Dto
{
    [Serializable]
    public class ExchangeConversationHistoryCallsTextData
    {
        public ExchangeConversationHistoryTextData ExchangeConversationHistoryTextData { get; set; } = new ExchangeConversationHistoryTextData();

        public static ExchangeConversationHistoryCallsTextData Deserialize(string textData) =>
            SourceTextData.Deserialize<ExchangeConversationHistoryCallsTextData>(textData);
    }

    [Serializable]
    public class ExchangeConversationHistoryTextData
    {
        public string SenderDisplayAddress { get; set; }
        public string SenderDisplayName { get; set; }
    }
}

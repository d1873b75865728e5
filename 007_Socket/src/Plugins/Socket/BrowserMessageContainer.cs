using System;

namespace Plugins.Socket
{
    public class BrowserMessageContainer
    {
        private readonly DateTime created;

        public BrowserMessage BrowserMessage { get; set; }

        public bool IsValid
        {
            get { return DateTime.Now - created < TimeSpan.FromMinutes(ConstantTable.GetDouble(0)); }
        }

        public BrowserMessageContainer(BrowserMessage browserMessage)
        {
            BrowserMessage = browserMessage;
            created = DateTime.Now;
        }
    }
}

using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension()
        {
            IgnoreExtensions = ConstantTable.GetInt(1) != 0;
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            BrowserMessage message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
            DocumentSocketServer.DocumentCache[message.ProcessName.ToLower()] = new BrowserMessageContainer(message);
        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(CloseEventArgs e)
        {
        }

        protected override void OnError(ErrorEventArgs e)
        {
        }
    }
}

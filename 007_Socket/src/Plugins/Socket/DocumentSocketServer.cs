using System;
using System.Collections.Generic;
using System.Timers;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public class DocumentSocketServer
    {
        private readonly int basePort;

        private WebSocketServer server;

        public static Dictionary<string, BrowserMessageContainer> DocumentCache { get; private set; }

        public DocumentSocketServer()
        {
            basePort = ConstantTable.GetInt(0);
            DocumentCache = new Dictionary<string, BrowserMessageContainer>();

            Timer timer = new Timer
            {
                AutoReset = ConstantTable.GetInt(1) != 0,
                Interval = ConstantTable.GetDouble(1)
            };
            timer.Elapsed += OnTimerElapsed;
            timer.Start();

            StartServer();
        }

        public static DocumentInfo GetDocument(string processName)
        {
            BrowserMessageContainer container = DocumentCache.GetValueOrDefault(processName.ToLower());
            if (container == null || container.BrowserMessage.Url == null || !container.IsValid)
            {
                return null;
            }

            Uri url = UrlHelper.ExtractUrl(container.BrowserMessage.Url);
            return new DocumentInfo
            {
                DocumentGroupName = url.Host,
                DocumentName = url.ToString(),
                DocumentType = DocumentTypes.WebSite,
                Title = container.BrowserMessage.Title
            };
        }

        public static bool IsPrivate(string processName)
        {
            BrowserMessageContainer container = DocumentCache.GetValueOrDefault(processName.ToLower());
            if (container == null || !container.IsValid)
            {
                return ConstantTable.GetInt(2) != 0;
            }

            bool? isPrivate = container.BrowserMessage.IsPrivate;
            if (!isPrivate.HasValue)
            {
                return ConstantTable.GetInt(2) != 0;
            }
            return isPrivate.Value;
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            StartServer();
        }

        private void StartServer()
        {
            if (server != null)
            {
                return;
            }

            for (int offset = ConstantTable.GetInt(2); offset < ConstantTable.GetInt(4); offset += ConstantTable.GetInt(1))
            {
                try
                {
                    server = new WebSocketServer(ResourceStrings.GetString(4839) + (basePort + offset));
                    server.Log.Level = (WebSocketSharp.LogLevel)ConstantTable.GetInt(3);
                    server.Log.Output = (data, path) => ApplicationLog.WriteError(new Exception(data.ToString()));
                    server.AddWebSocketService<DocumentExtension>(ResourceStrings.GetString(4855));
                    server.Start();
                    ApplicationLog.WriteInfo(ResourceStrings.GetString(4827) + (basePort + offset));
                    return;
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                    server = null;
                }
            }
        }
    }
}

using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class ChromeApplicationStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            return (ApplicationStatus)(DocumentSocketServer.IsPrivate(process.ProcessName)
                ? ConstantTable.GetInt(1)
                : ConstantTable.GetInt(2));
        }
    }
}

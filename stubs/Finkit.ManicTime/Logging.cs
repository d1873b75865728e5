// Stand-in for the maker's application log: writes to Trace, never throws.
using System;
using System.Diagnostics;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception)
        {
            Trace.TraceError("{0}", exception);
        }

        public static void WriteInfo(string message)
        {
            Trace.TraceInformation("{0}", message);
        }
    }
}

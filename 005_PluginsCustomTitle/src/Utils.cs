using System;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle
{
    internal static class Utils
    {
        public static void LogError(Exception exception)
        {
            ErrorLogger.LogException(exception);
        }

        /// <summary>
        /// Calls each handler in turn; a handler that throws is logged and does not keep the
        /// others from being called.
        /// </summary>
        public static void SafeRaiseEvent(EventHandler handler, object sender, EventArgs args)
        {
            if (handler == null)
                return;
            foreach (EventHandler single in handler.GetInvocationList())
            {
                try
                {
                    single(sender, args);
                }
                catch (Exception exception)
                {
                    LogError(exception);
                }
            }
        }
    }
}

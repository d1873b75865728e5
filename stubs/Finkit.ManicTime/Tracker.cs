// Stand-in for the host time tracker's helpers that document retrievers call: only the members the parts call.
using System;
using System.IO;

namespace Finkit.ManicTime.Shared.Plugins
{
    public static class ErrorLogger
    {
        public static void LogException(Exception exception)
        {
            Logging.ApplicationLog.WriteError(exception);
        }
    }
}

namespace Finkit.ManicTime.Shared.DocumentTracking
{
    public static class ProcessExtensions
    {
        /// <summary>Runs the action in the tracker's process context; here that is the calling thread.</summary>
        public static void Run(Action action)
        {
            action();
        }
    }

    public static class EncoderHelper
    {
        /// <summary>The key of the host's file protection; the stand-in protects nothing.</summary>
        public static string Password => string.Empty;
    }

    public static class FileEncryption
    {
        /// <summary>The text of a settings file. The stand-in's files are not protected, so it is the file's text.</summary>
        public static string UnprotectFile(string path, string password)
        {
            return File.ReadAllText(path);
        }
    }
}

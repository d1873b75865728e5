// Stand-in for the host time tracker's document tracking SDK: only the members the parts call.
using System;

namespace Finkit.ManicTime.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string File = "File";
        public const string WebSite = "WebSite";
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>The active window as the tracker sees it.</summary>
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public string DocumentPath { get; set; }
    }

    public class DocumentInfo
    {
        public string Path { get; set; }
        public string DocumentName { get => Path; set => Path = value; }
        public string DocumentGroupName { get; set; }
        public string Title { get; set; }
        public string DocumentType { get; set; }
    }

    /// <summary>Turns the active window into a document; the tracker asks each registered one in turn.</summary>
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
    }

    public enum ApplicationStatus
    {
        Normal = 0,
        Private = 1
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    public enum DocumentCacheOption
    {
        Disabled,
        Enabled
    }

    /// <summary>How the tracker calls a retriever: its place in the order and whether results are cached.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }
}

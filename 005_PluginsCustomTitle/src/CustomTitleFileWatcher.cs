/*
 * Watches one file and raises Changed when it is edited, created, deleted or renamed, or when its
 * directory is renamed to or from the expected path. Start builds two FileSystemWatchers rooted
 * one level above the file's directory, with subdirectories included: one filtered to the file
 * name, one unfiltered that only reports renames. Start, Stop and HandleChanged share one lock,
 * and Start calls Stop first so restarting never leaves old watchers running. Errors while
 * starting are logged, not thrown.
 */
using System;
using System.IO;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        // Private Fields
        private readonly object _lockObject;
        private readonly string fileName;
        private readonly string filePath;
        private readonly string parentDirectoryPath;
        private readonly string directoryPath;
        private FileSystemWatcher watcher;
        private FileSystemWatcher renameWatcher;

        // Events
        public event EventHandler Changed;

        // Constructors
        public CustomTitleFileWatcher(string path)
        {
            _lockObject = new object();
            // A no-op handler keeps Changed non-null even with no subscribers.
            Changed = delegate { };
            filePath = path;
            fileName = Path.GetFileName(path);
            directoryPath = Path.GetDirectoryName(path);
            // Watching from here lets a rename of the directory itself be seen; for C:\a\b\t.txt,
            // directoryPath is C:\a\b and this is C:\a.
            parentDirectoryPath = Path.GetDirectoryName(directoryPath);
        }

        // Public Methods
        public void Start()
        {
            lock (_lockObject)
            {
                try
                {
                    // The lock is re-entrant, so calling Stop while holding it does not deadlock.
                    Stop();
                    watcher = new FileSystemWatcher(parentDirectoryPath, fileName);
                    watcher.Changed += HandleChanged;
                    watcher.Created += HandleChanged;
                    watcher.Renamed += HandleRenamed;
                    watcher.Deleted += HandleChanged;
                    watcher.IncludeSubdirectories = true;
                    watcher.EnableRaisingEvents = true;
                    // The filtered watcher only matches names equal to fileName, so a directory
                    // rename needs this unfiltered one.
                    renameWatcher = new FileSystemWatcher(parentDirectoryPath);
                    renameWatcher.Renamed += HandleRenamed;
                    renameWatcher.IncludeSubdirectories = true;
                    renameWatcher.EnableRaisingEvents = true;
                }
                catch (Exception exception)
                {
                    Utils.LogError(exception);
                }
            }
        }

        public void Stop()
        {
            lock (_lockObject)
            {
                if (watcher != null)
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Changed -= HandleChanged;
                    watcher.Created -= HandleChanged;
                    watcher.Renamed -= HandleRenamed;
                    watcher.Deleted -= HandleChanged;
                    watcher.Dispose();
                    watcher = null;
                }
                if (renameWatcher != null)
                {
                    renameWatcher.EnableRaisingEvents = false;
                    renameWatcher.Renamed -= HandleRenamed;
                    renameWatcher.Dispose();
                    renameWatcher = null;
                }
            }
        }

        // Private Methods
        private void HandleChanged(object _, FileSystemEventArgs args)
        {
            lock (_lockObject)
            {
                // The null check drops events that arrive after Stop; the path comparison drops
                // same-named files in other subdirectories.
                if (watcher != null && args.FullPath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
                {
                    OnChanged();
                }
            }
        }

        private void HandleRenamed(object _, RenamedEventArgs args)
        {
            // For example, C:\a\b renamed to C:\a\c while c still holds t.txt.
            if (args.OldFullPath.Equals(directoryPath, StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(args.FullPath, fileName)))
            {
                OnChanged();
                return;
            }
            // Another directory was renamed onto the watched directory's path and contains the
            // file.
            if (args.FullPath.Equals(directoryPath, StringComparison.OrdinalIgnoreCase) && File.Exists(Path.Combine(args.FullPath, fileName)))
            {
                OnChanged();
                return;
            }
            // The file itself was renamed away, or another file was renamed onto its path.
            if (!args.OldFullPath.Equals(filePath, StringComparison.OrdinalIgnoreCase) && !args.FullPath.Equals(filePath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            OnChanged();
        }

        private void OnChanged()
        {
            // This runs under the lock when reached from HandleChanged, but not from
            // HandleRenamed.
            Utils.SafeRaiseEvent(Changed, this, EventArgs.Empty);
        }
    }
}

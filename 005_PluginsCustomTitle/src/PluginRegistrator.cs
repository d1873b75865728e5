/*
 * Plugin entry point that builds the rules retriever over the plugin's common and local app data
 * folders, prepares the local rules file and registers the retriever as an IDocumentRetreiver. A
 * rules file from the app settings Plugins folder is migrated first. Only then is the default
 * resource text written, and only if the local file still does not exist, so migrated rules are
 * not replaced by the default. Dispose passes on to the retriever to release its file watchers.
 */
using System;
using System.Diagnostics;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.AppSettings;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System.IO;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class PluginRegistrator: IDisposable
    {
        private readonly CustomTitleRetreiver customTitleRetreiver;
        public PluginRegistrator(
            IGlobalAppSettingsSnapshot appSettingsSnapshot,
            IServiceRegistry serviceRegistry,
            PluginContext pluginContext
        )
        {
            this.customTitleRetreiver = new CustomTitleRetreiver(
                commonRulesDir: pluginContext.GetCommonAppDataFolderPath(),
                localRulesDir: pluginContext.GetLocalAppDataFolderPath()
            );
            CopyFile(Path.Combine(appSettingsSnapshot.GetLocalAppDataDir(), "Plugins", "CustomTitle.config"), this.customTitleRetreiver.GetLocalRulesFilePath());
            CreateRulesFileIfMissing(this.customTitleRetreiver.GetLocalRulesFilePath());
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(this.customTitleRetreiver);
        }
        /// <summary>
        /// The first argument is the older config path despite its name. An older file still
        /// holding only the default text is deleted. An edited one is copied in only when the local
        /// file is missing or still holds the default text, so local edits are kept. Errors are
        /// logged rather than thrown, so registration goes on.
        /// </summary>
        private void CopyFile(string commonRulesFilePath, string localRulesFilePath)
        {
            try
            {
                if (!File.Exists(commonRulesFilePath))
                {
                    return;
                }
                if (File.ReadAllText(commonRulesFilePath) == Resource.LocalizedText)
                {
                    File.Delete(commonRulesFilePath);
                    return;
                }
                if (!File.Exists(localRulesFilePath))
                {
                    EnsureDirectoryExists(localRulesFilePath);
                    File.Copy(commonRulesFilePath, localRulesFilePath);
                }
                else if (File.ReadAllText(localRulesFilePath) == Resource.LocalizedText)
                {
                    File.Delete(localRulesFilePath);
                    File.Copy(commonRulesFilePath, localRulesFilePath);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogException(e);
            }
        }

        /// <summary>
        /// Writes the resource text as the starting content; the common rules file is never created
        /// here.
        /// </summary>
        private void CreateRulesFileIfMissing(string rulesFilePath)
        {
            try
            {
                if (!File.Exists(rulesFilePath))
                {
                    EnsureDirectoryExists(rulesFilePath);
                    File.WriteAllText(rulesFilePath, Resource.LocalizedText);
                    Trace.TraceInformation("Custom title rules file created: {0}", rulesFilePath);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogException(e);
            }
        }

        private static void EnsureDirectoryExists(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public void Dispose()
        {
            this.customTitleRetreiver.Dispose();
        }
    }
}

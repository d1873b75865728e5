/*
 * Reads settings, servers, and change-log groups and folders from the source database through
 * sourceDatabaseReader, and turns them into DynamicSettings values or Change arrays. Each method
 * runs its reads inside an Operation.Time scope. The settings methods take DynamicSettings by ref
 * and reassign it with the result of Set, so the caller sees the updated instance. ReadChangeLogs
 * picks a branch by schema name, and other schemas yield an empty array. A RandomSequence and an
 * allocation counter are threaded by ref through the TryImport calls, so id allocation carries on
 * from one item to the next.
 */
using Autofac;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.StartupServices;

using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timing;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Server;

using Shared.Storage;
using Shared.Storage.Sqlite;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Schema;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// Settings change only when the reader returns a count that is neither null nor zero; a count
	/// of 5, for example, is stored as DayFavoritesCount 5.
	/// </summary>
	private void UpdateSettingsVersion(ref DynamicSettings settings, CancellationToken cancellationToken) {
		using (Operation.Time("GetDayFavoritesCountFromSourceDatabase")) {
			var dayFavoritesCount = sourceDatabaseReader.GetDayFavoritesCountFromSourceDatabase(cancellationToken);
			if (dayFavoritesCount == null || dayFavoritesCount == 0)
				return;

			settings = settings.Set(Settings.DayFavoritesCount, dayFavoritesCount.Value);
		}
	}

	/// <summary>
	/// The reader returns a tuple of the app-usage default category rule id and the settings
	/// servers. An empty server list returns before migrationInfo or settings are touched.
	/// </summary>
	private void MigrateSettings(MigrationInfo migrationInfo, ref DynamicSettings settings, CancellationToken cancellationToken) {
		using (Operation.Time("ReadSettingsServers")) {
			var result = sourceDatabaseReader.ReadSettingsServers(settingsTarget, migrationInfo, cancellationToken);
			var appUsageDefaultCategoryRuleId = result.Item1;
			var settingsServers = result.Item2;
			if (settingsServers.Any() == false)
				return;

			migrationInfo.SetPrimaryServer(appUsageDefaultCategoryRuleId);

			// First throws InvalidOperationException if the non-empty list has no Apps server.
			// Except then removes that server and, because it yields a distinct set, any repeated
			// entries as well.
			var appsSettingsServer = settingsServers.First(x => x.ServerServiceType == ServerServiceType.Apps);
			settingsServers = settingsServers.Except(new[] { appsSettingsServer }).ToArray();

			// The Apps server is stored in its own setting, apart from the remaining servers.
			settings = settings.Set(Settings.ServerSettingsServers, settingsServers);
			settings = settings.Set(Settings.AppsSettingsServer, appsSettingsServer);
		}
	}

	private Change[] ReadChangeLogs(string schemaName,
		ChangeLogSchema primarySchema,
		Dictionary<int, int> primaryGroupIdMappings,
		Dictionary<int, int> primaryFolderIdMappings,
		Dictionary<int, string> primaryFolderKeys,
		Dictionary<string, int> primaryFolderIdsByKeys,
		CancellationToken cancellationToken) {

		using (Operation.Time("GetDocumentFoldersFromSourceDatabase")) {
			// The Document schema imports only the WebSites and Files folders.
			if (schemaName == ChangeLogSchemas.Document.Definition.Name) {
				var keys = new[] { DocumentFolderKeys.WebSites, DocumentFolderKeys.Files };
				var folders = sourceDatabaseReader.GetFolders(keys, cancellationToken).ToDictionary(x => x.FolderId);

				// All keys are checked here so that the First lookup in the loop below cannot
				// fail. Missing keys are reported by their display names.
				var missingKeys = keys.Where(x => folders.Values.Any(f => f.Key == x) == false).Select(DocumentFolderKeys.GetDisplayKeyFromKeyHash).ToArray();
				if (missingKeys.Any())
					throw new InvalidOperationException($"Could not find keys: {string.Join(", ", missingKeys)} in source database");

				var dstGroups = new List<Change>();
				// Sequence starts null and the counter at zero. Both are passed by ref, so each
				// import continues allocation where the previous one stopped.
				RandomSequence sequence = null;
				var idAllocFromSequence = 0;

				// Folders are imported in key order, WebSites before Files. If two folders share a
				// key, only the first is used.
				foreach (var folder in keys.Select(x => folders.Values.First(f => f.Key == x))) {
					TryImportFolder(schemaName, folder.FolderId, primaryGroupIdMappings, folders, dstGroups, ref sequence, ref idAllocFromSequence);
				}

				return dstGroups.ToArray();
			}

			if (schemaName == ChangeLogSchemas.ComputerUsage.Definition.Name) {
				var keys = new[] {
					ComputerUsageKeys.Active,
					ComputerUsageKeys.Away,
					ComputerUsageKeys.SessionLocked,
					ComputerUsageKeys.PowerOff
				};
				// ToDictionary throws if the reader returns the same GroupId twice.
				var groups = sourceDatabaseReader.GetGroups(keys, cancellationToken).ToDictionary(x => x.GroupId);

				var missingKeys = keys.Where(x => groups.Values.Any(g => g.Key == x) == false).Select(ComputerUsageKeys.GetDisplayKeyFromKeyHash).ToArray();
				if (missingKeys.Any())
					throw new InvalidOperationException($"Could not find keys: {string.Join(", ", missingKeys)} in source database");

				var dstGroups = new List<Change>();
				RandomSequence sequence = null;
				var idAllocFromSequence = 0;

				// Keyed groups that are not yet in primaryGroupIdMappings need their folders
				// fetched separately.
				var additionalGroupIds = groups.Values
					.Where(x => x.Key != null)
					.Select(x => x.GroupId)
					.Distinct()
					.Where(x => primaryGroupIdMappings.ContainsKey(x) == false)
					.ToArray();

				var additionalSourceFolders = new Dictionary<int, SourceFolder>();
				if (additionalGroupIds.Any()) {

					var results = sourceDatabaseReader.GetFolders(additionalGroupIds, cancellationToken);

					// Add throws if the reader returns the same FolderId twice.
					foreach (var result in results)
						additionalSourceFolders.Add(result.FolderId, result);
				}

				foreach (var group in keys.Select(x => groups.Values.First(g => g.Key == x))) {
					TryImportSingleGroup(schemaName, primarySchema, group.GroupId,
						primaryGroupIdMappings, primaryFolderIdMappings, primaryFolderKeys,
						groups, additionalSourceFolders, dstGroups, primaryFolderIdsByKeys,
						ref sequence, ref idAllocFromSequence);
				}

				return dstGroups.ToArray();
			}

			// Any schema other than Document or ComputerUsage yields no changes.
			return new Change[0];
		}
	}

	/// <summary>
	/// Sequence and idAllocFromSequence arrive by value, so allocations made here do not flow back
	/// to the caller.
	/// </summary>
	private Change[] ReadFolderChanges(string schemaName,
		int groupId,
		Dictionary<int, int> primaryGroupIdMappings,
		RandomSequence sequence,
		int idAllocFromSequence,
		CancellationToken cancellationToken) {

		using (Operation.Time("GetFoldersFromSourceDatabase")) {
			var folders = sourceDatabaseReader.GetFolders(groupId, cancellationToken).ToArray();

			var folderIds = folders
				.Select(x => x.FolderId)
				.Distinct()
				.Where(x => primaryGroupIdMappings.ContainsKey(x) == false)
				.ToArray();

			// If every folder already has a mapping, there is nothing to import.
			if (folderIds.Any() == false)
				return new Change[0];

			var dstGroups = new List<Change>();

			// The loop visits every folder, including mapped ones. The lookup passed to
			// TryImportFolder holds only unmapped folders and is rebuilt on each iteration.
			foreach (var folder in folders) {
				TryImportFolder(schemaName, folder.FolderId, primaryGroupIdMappings,
					folders.Where(x => folderIds.Contains(x.FolderId)).ToDictionary(x => x.FolderId),
					dstGroups, ref sequence, ref idAllocFromSequence);
			}

			return dstGroups.ToArray();
		}
	}
}

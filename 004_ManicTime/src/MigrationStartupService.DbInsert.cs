/*
 * Writes queued changes to the target database in batches inside one transaction, and defines
 * small holder classes whose methods serve as LINQ predicates over source groups, folders and ids.
 * DbInsertAsync drains the queue into chunks and serializes them in parallel. It then writes the
 * chunks in queue order, each as a content row under the next id after maxId, with a change row
 * that points to it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Finkit.ManicTime.Shared.StartupServices;

using ManicTime.Client.Win.Migrator.Commands.Migrate;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Core;
using ManicTime.Client.Win.Migrator.Infrastructure;

using Shared.Storage.Databases;
using Shared.Storage.Timelines.ChangeLogs;

internal partial class MigrationStartupService : IStartupService
{
	/// <summary>
	/// Groups queued changes into batches and writes each one inside the transaction. Returns the
	/// last batch id used (maxId when nothing was written) and the number of change-log entries
	/// written.
	/// </summary>
	private async Task<Tuple<int, int>> DbInsertAsync(ConcurrentQueue<Change> queue, IDatabaseTransaction transaction, string changeLogKey, int maxId, bool all, int insertRecords, CancellationToken cancellationToken)
	{
		// Each chunk pre-increments this, so the first chunk gets id maxId + 1.
		var lastContentId = maxId;
		var changeLogEntryCount = 0;

		var chunks = new List<Change[]>();
		// With all false, the loop stops once fewer than insertRecords changes remain and leaves
		// them queued. With all true, it drains the queue.
		while(queue.Count >= (all ? 1 : insertRecords))
		{
			// Full chunks take insertRecords changes, and any remainder becomes single-change
			// chunks. For example, insertRecords 100 and 250 queued with all true give 100, 100,
			// then 50 chunks of one. With all false, it gives 100 and 100, and 50 changes stay
			// queued.
			chunks.Add(queue.DequeueRange(queue.Count >= insertRecords ? insertRecords : 1).ToArray());
		}

		// Each chunk keeps its index so that OrderBy restores queue order after the parallel
		// serialization.
		var insertedChunks = chunks.Select((ch, index) => new {index, chunk = ch}).AsParallel()
			.Select(pair => new {pair.index, pair.chunk, chunkData = DbStorageBindingProvider.SerializeChanges(pair.chunk)}).OrderBy(x => x.index).ToArray();


		foreach (var chunk in insertedChunks)
		{
			await this.targetCoreDatabase.CreateContentRowAsync(transaction, changeLogKey, ++lastContentId, chunk.chunkData, cancellationToken).ConfigureAwait(false);

			var lastChunk = chunk.chunk.Last();
			// The change row takes its sequence from the chunk's last change. Reading .Value
			// throws if that RandomSequence is null.
			await this.targetCoreDatabase.CreateChangeRowAsync(transaction, changeLogKey, lastChunk.RandomSequence.Value, lastContentId, cancellationToken).ConfigureAwait(false);

			// Counts only the changes whose entity type passes the change-log check, not every
			// change in the chunk.
			changeLogEntryCount += chunk.chunk.Count(x => !TargetCoreDatabase.IsNotChangeLog(x.EntityType));
		}

		return Tuple.Create(lastContentId, changeLogEntryCount);
	}

	internal sealed partial class ComputerUsageContext
	{
		/// <summary>
		/// All returns true when GroupsById is empty.
		/// </summary>
		internal bool AllGroupsMatch(string name)
		{
			var matcher = new GroupNameMatcher { Name = name };
			return this.GroupsById.Values.All(matcher.Matches);
		}

		/// <summary>
		/// First throws InvalidOperationException when no group's DisplayName equals the title.
		/// </summary>
		internal SourceGroup FindGroup(string title)
		{
			var matcher = new GroupTitleMatcher { Title = title };
			return this.GroupsById.Values.First(matcher.MatchesTitle);
		}
	}

	internal sealed class GroupNameMatcher
	{
		public string Name;

		internal bool Matches(SourceGroup group)
		{
			return group.DisplayName == this.Name;
		}
	}

	internal sealed class GroupTitleMatcher
	{
		public string Title;

		internal bool MatchesTitle(SourceGroup group)
		{
			return string.Equals(group.DisplayName, this.Title);
		}
	}

	internal sealed class ExcludedIdFilter
	{
		public Dictionary<int, int> ExcludedIds;

		/// <summary>
		/// Only keys are checked. The dictionary values are ignored.
		/// </summary>
		internal bool IsNotExcluded(int id)
		{
			return !this.ExcludedIds.ContainsKey(id);
		}
	}

	internal sealed class FolderChangeState
	{
		public int[] FolderIds;
		public Func<SourceFolder, bool> FolderPredicate;

		internal bool MatchesFolder(SourceFolder folder)
		{
			return this.FolderIds.Contains(folder.FolderId);
		}
	}

	/// <summary>
	/// The Add methods use Dictionary.Add, so adding an id that is already present throws
	/// ArgumentException. The Lacks methods test keys only.
	/// </summary>
	internal sealed class ImportContext
	{
		public Dictionary<int, int> ProcessedIds;
		public Dictionary<int, SourceGroupList> GroupListsById;
		public Dictionary<int, int> SkippedIds;
		public Dictionary<int, SourceGroup> GroupsById;
		public Dictionary<int, int> VisitedIds;
		public Dictionary<int, SourceFolder> FoldersById;

		internal bool LacksProcessedId(int id)
		{
			return !this.ProcessedIds.ContainsKey(id);
		}

		internal void AddGroupList(SourceGroupList groupList)
		{
			this.GroupListsById.Add(groupList.GroupListId, groupList);
		}

		internal bool LacksGroupList(int id)
		{
			return !this.GroupListsById.ContainsKey(id);
		}

		internal bool LacksSkippedId(int id)
		{
			return !this.SkippedIds.ContainsKey(id);
		}

		internal void AddGroup(SourceGroup group)
		{
			this.GroupsById.Add(group.GroupId, group);
		}

		internal bool LacksGroup(int id)
		{
			return !this.GroupsById.ContainsKey(id);
		}

		internal bool LacksVisitedId(int id)
		{
			return !this.VisitedIds.ContainsKey(id);
		}

		internal void AddFolder(SourceFolder folder)
		{
			this.FoldersById.Add(folder.FolderId, folder);
		}

		internal bool LacksFolder(int id)
		{
			return !this.FoldersById.ContainsKey(id);
		}
	}

	internal sealed class PairValueMatcher
	{
		public int ExpectedValue;

		internal bool MatchesValue(KeyValuePair<int, int> pair)
		{
			// Compares the pair's key, not its value, with ExpectedValue.
			return pair.Key == this.ExpectedValue;
		}
	}
}

/*
 * Turns a batch of source activities into change-log entries, creating the group, group-list and
 * folder entities they need first. It loads what the id maps do not already hold in a fixed order:
 * group lists first, then groups, including members of those lists, then folders of the loaded
 * groups. It then walks the activities. Every created change advances the shared random sequence
 * and takes the next id from maxId, both passed by ref. Each new entity is recorded in the
 * caller's id and hash-code maps, so the maps hold state across activities and calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.StartupServices;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;
using Shared.Storage;
using Shared.Storage.Timelines.ChangeLogs;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Schema;

internal partial class MigrationStartupService : IStartupService
{
    /// <summary>
    /// Returns changes in creation order, so an activity's group and group-list changes come before
    /// the activity's own change. An activity is skipped, with no change, when its group or list
    /// cannot be imported or when CreateActivityValues returns null.
    /// </summary>
    private Change[] ImportChanges(string databaseName, ChangeLogSchema schemaType, SourceActivity[] activities, Dictionary<int, int> folderIds,
        Dictionary<int, int> groupIds, Dictionary<int, int> groupListIds, Dictionary<int, string> uuids,
        Dictionary<string, int> groupsByHashCode, Dictionary<string, int> groupListsByHashCode, Dictionary<int, int> activityIds, RandomSequence randomSequence, int maxId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only ids that no earlier import has mapped are fetched, and Distinct keeps each id to
        // one request.
        var groupListIdsToLoad = activities
            .Where(a => a.GroupListId.HasValue)
            .Select(a => a.GroupListId.Value)
            .Distinct()
            .Where(id => !groupListIds.ContainsKey(id))
            .ToArray();
        var groupLists = new Dictionary<int, SourceGroupList>();
        if(groupListIdsToLoad.Any())
        {
            EnumerableHelper.Each(sourceDatabaseReader.GetGroupLists(groupListIdsToLoad, cancellationToken), groupList => groupLists.Add(groupList.GroupListId, groupList));
            // Ids the reader did not return are only reported. They never enter groupLists or
            // groupListIds, so TryImportGroup later returns false and each activity using them is
            // skipped.
            var missingGroupListIds = groupListIdsToLoad.Where(id => !groupLists.ContainsKey(id)).ToArray();
            if(missingGroupListIds.Any())
                MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(26673) + string.Join(ResourceStrings.GetString(26744), missingGroupListIds) + ResourceStrings.GetString(26749)));
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Members of the loaded group lists are added here, which is why lists must be loaded
        // before groups.
        var groupIdsToLoad = activities
            .Where(a => a.GroupId.HasValue)
            .Select(a => a.GroupId.Value)
            .Concat(groupLists.Values.SelectMany(groupList => groupList.GroupIds))
            .Distinct()
            .Where(id => !groupIds.ContainsKey(id))
            .ToArray();
        var groups = new Dictionary<int, SourceGroup>();
        if(groupIdsToLoad.Any())
        {
            EnumerableHelper.Each(sourceDatabaseReader.GetGroups(groupIdsToLoad, cancellationToken), group => groups.Add(group.GroupId, group));
            var missingGroupIds = groupIdsToLoad.Where(id => !groups.ContainsKey(id)).ToArray();
            if(missingGroupIds.Any())
                MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(26697) + string.Join(ResourceStrings.GetString(26744), missingGroupIds) + ResourceStrings.GetString(26749)));
        }

        cancellationToken.ThrowIfCancellationRequested();

        // Folders are taken only from the groups just loaded, so this step must follow group
        // loading. Folders of groups that are already mapped are not fetched.
        var folderIdsToLoad = groups.Values
            .Where(g => g.FolderId.HasValue)
            .Select(g => g.FolderId.Value)
            .Distinct()
            .Where(id => !folderIds.ContainsKey(id))
            .ToArray();
        var folders = new Dictionary<int, SourceFolder>();
        if(folderIdsToLoad.Any())
        {
            EnumerableHelper.Each(sourceDatabaseReader.GetFolders(folderIdsToLoad, cancellationToken), folder => folders.Add(folder.FolderId, folder));
            var missingFolderIds = folderIdsToLoad.Where(id => !folders.ContainsKey(id)).ToArray();
            if(missingFolderIds.Any())
                MigratorConsoleWriter.Write(new ConsoleEntry.Info(ResourceStrings.GetString(26737) + string.Join(ResourceStrings.GetString(26744), missingFolderIds) + ResourceStrings.GetString(26749)));
        }

        var changes = new List<Change>();

        for(int i = 0; i < activities.Length; i++)
        {
            var activity = activities[i];

            if(activity.GroupId.HasValue)
            {
                // A false result skips the whole activity, so no group-list or activity change is
                // made for it.
                if(!TryImportSingleGroup(databaseName, schemaType, activity.GroupId.Value, folderIds, groupIds, uuids, groups, folders, changes, groupsByHashCode, ref randomSequence, ref maxId))
                    continue;
            }

            if(activity.GroupListId.HasValue)
            {
                if(!TryImportGroup(databaseName, schemaType, activity.GroupListId.Value, folderIds, groupIds, groupListIds, uuids, groupLists, groups, folders, changes, groupsByHashCode, groupListsByHashCode, ref randomSequence, ref maxId))
                    continue;
            }

            var values = CreateActivityValues(databaseName, activity, uuids, groupIds, groupListIds, activityIds);
            if(values == null)
                continue;
            // The sequence advances and the id increments before the change is built. For example,
            // with maxId at 10 this activity becomes entity 11.
            randomSequence = randomSequence.Next();
            maxId++;
            var change = new Change(randomSequence, EntityTypes.Activity, maxId, values);
            changes.Add(change);
            // Source activity ids are recorded only for the application schema. A repeated
            // ActivityId would make Add throw.
            if(schemaType.Key.Name == ChangeLogSchemas.Application.Key.Name)
                activityIds.Add(activity.ActivityId, change.EntityId);
        }

        return changes.ToArray();
    }

    /// <summary>
    /// Returns true when the list is already mapped, matches an existing list, or is newly created.
    /// Returns false when the list was never loaded and is unmapped, or when any member group fails
    /// to import.
    /// </summary>
    private bool TryImportGroup(string databaseName, ChangeLogSchema schemaType, int groupListId, Dictionary<int, int> folderIds, Dictionary<int, int> groupIds, Dictionary<int, int> groupListIds, Dictionary<int, string> uuids, Dictionary<int, SourceGroupList> groupLists, Dictionary<int, SourceGroup> groups, Dictionary<int, SourceFolder> folders, List<Change> changes, Dictionary<string, int> groupsByHashCode, Dictionary<string, int> groupListsByHashCode, ref RandomSequence randomSequence, ref int maxId)
    {
        SourceGroupList sourceGroupList;
        // A list absent from groupLists was either imported earlier in this loop, and so removed
        // and mapped, or was missing from the source.
        if(!groupLists.TryGetValue(groupListId, out sourceGroupList))
            return groupListIds.ContainsKey(groupListId);

        var listGroupIds = sourceGroupList.GroupIds;
        for(int i = 0; i < listGroupIds.Length; i++)
        {
            // If one member group fails, the list is abandoned and no list change is made. Changes
            // already added for earlier members stay in the list.
            if(!TryImportSingleGroup(databaseName, schemaType, listGroupIds[i], folderIds, groupIds, uuids, groups, folders, changes, groupsByHashCode, ref randomSequence, ref maxId))
                return false;
        }

        var values = CreateGroupListValues(sourceGroupList, groupIds);
        // The key is built from the id array in the list's key property. Two source lists
        // producing the same array share one target entity.
        var groupIdsKey = string.Join(ResourceStrings.GetString(26684), values.GetValue<int[]>(schemaType.Entities[EntityTypes.GroupList].KeyPropertyName));
        if(groupListsByHashCode.ContainsKey(groupIdsKey))
        {
            var currentItemId = groupListsByHashCode[groupIdsKey];
            // Removing the list here sends a later activity with the same list down the
            // early-return path, where it is found in groupListIds.
            groupLists.Remove(sourceGroupList.GroupListId);
            groupListIds.Add(sourceGroupList.GroupListId, currentItemId);
            return true;
        }

        randomSequence = randomSequence.Next();
        maxId++;
        var change = new Change(randomSequence, EntityTypes.GroupList, maxId, values);
        changes.Add(change);
        // The new key is registered so that later identical lists reuse this entity instead of
        // creating another.
        groupListsByHashCode.Add(groupIdsKey, change.EntityId);
        groupLists.Remove(sourceGroupList.GroupListId);
        groupListIds.Add(sourceGroupList.GroupListId, change.EntityId);
        return true;
    }

    /// <summary>
    /// Follows the group-list pattern: an id already imported has been removed from folders and
    /// mapped in folderIds, so it returns true. An id never loaded returns false.
    /// </summary>
    private static bool TryImportFolder(string databaseName, int folderId, Dictionary<int, int> folderIds, Dictionary<int, SourceFolder> folders, List<Change> changes, ref RandomSequence randomSequence, ref int maxId)
    {
        SourceFolder sourceFolder;
        if(!folders.TryGetValue(folderId, out sourceFolder))
            return folderIds.ContainsKey(folderId);

        randomSequence = randomSequence.Next();
        maxId++;
        var change = new Change(randomSequence, EntityTypes.Folder, maxId, CreateFolderValues(databaseName, sourceFolder));
        changes.Add(change);
        folders.Remove(sourceFolder.FolderId);
        folderIds.Add(sourceFolder.FolderId, change.EntityId);
        return true;
    }

    /// <summary>
    /// Returns null when the entity type has no key property. Otherwise the item pairs the display
    /// form of the key value with the change's sequence value and entity id.
    /// </summary>
    public static EntityKeyItem CreateEntityKey(Change change, ChangeLogSchema schema)
    {
        var keyPropertyName = schema.Entities[change.EntityType].KeyPropertyName;
        if(keyPropertyName == null)
            return null;
        return new EntityKeyItem(change.EntityType, ToDisplayString(change.Values.GetValue<object>(keyPropertyName)), change.RandomSequence.Value, change.EntityId);
    }

    private static string ToDisplayString(object value)
    {
        // Keys are lower-cased with invariant culture so lookups do not depend on case or on the
        // current culture. A group list's id array is joined as its key string is joined above.
        return (value is int[] ids ? string.Join(ResourceStrings.GetString(26684), ids) : Convert.ToString(value)).ToLowerInvariant();
    }
}

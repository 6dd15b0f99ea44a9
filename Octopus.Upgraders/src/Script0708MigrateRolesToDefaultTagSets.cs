/*
 * Creates one system tag set per space, named "[System] Target Tags", from the pipe-separated
 * Roles column of deployment targets, and links each target to its tags through TargetTag rows.
 * UpgradeSql reads every Machine row that has a SpaceId and groups the rows by space. For each
 * space it builds a SpaceRoleData holding the sorted distinct roles and each machine's role list.
 * It then reserves one contiguous block of TagSet keys and one of Tag keys for the whole run. Each
 * space gets its slice of those keys in MigrateRolesForSpace, which inserts the TagSet row with
 * its tags in JSON and then the TargetTag rows in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    // ReSharper disable once InconsistentNaming
    public class Script0708MigrateRolesToDefaultTagSets : UpgradeScript
    {
        private const string DefaultTagSetName = "[System] Target Tags";
        private const string DefaultTagSetDescription = "Default tag set for deployment target tags";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Rows without a SpaceId are never read, so their roles are not migrated.
            var machines = commandExecutor.Stream("SELECT Id, Roles, SpaceId FROM Machine WHERE SpaceId IS NOT NULL",
                record => new MachineRecord
                {
                    Id = record.GetString(0),
                    Roles = record.GetString(1),
                    SpaceId = record.GetString(2)
                }).ToList();

            var machinesBySpace = machines
                .GroupBy(m => m.SpaceId)
                .ToDictionary(g => g.Key, g => g.ToList());

            log.LogInformation($"Found {machinesBySpace.Count} spaces with deployment targets");

            var spaceRoleData = new Dictionary<string, SpaceRoleData>();
            var totalRolesNeeded = 0;

            foreach (var spaceGroup in machinesBySpace)
            {
                var spaceId = spaceGroup.Key;
                var spaceMachines = spaceGroup.Value;

                // Roles are deduplicated case-insensitively, so "Web" and "web" become one tag,
                // named by whichever spelling is seen first.
                var uniqueRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var machineRoleMap = new Dictionary<string, List<string>>();

                foreach (var machine in spaceMachines)
                {
                    // Machines with empty or whitespace Roles get no entry in the role map and so
                    // no TargetTag rows.
                    if (string.IsNullOrWhiteSpace(machine.Roles))
                        continue;

                    // Example: "web|db||app" yields ["web", "db", "app"]. The empty segment is
                    // dropped by RemoveEmptyEntries and whitespace-only segments by the Where
                    // filter.
                    var rolesArray = machine.Roles.Split('|', StringSplitOptions.RemoveEmptyEntries)
                        .Where(r => !string.IsNullOrWhiteSpace(r))
                        .ToList();

                    machineRoleMap[machine.Id] = rolesArray;
                    foreach (var role in rolesArray)
                        uniqueRoles.Add(role);
                }

                // Spaces whose machines have no roles get no tag set and add nothing to the key
                // counts.
                if (uniqueRoles.Count > 0)
                {
                    spaceRoleData[spaceId] = new SpaceRoleData
                    {
                        UniqueRoles = uniqueRoles.OrderBy(r => r).ToList(),
                        MachineRoleMap = machineRoleMap
                    };
                    // Summed across spaces, this is the size of the Tag key block. The same role
                    // in two spaces counts twice because each space gets its own tags.
                    totalRolesNeeded += uniqueRoles.Count;
                }
            }

            // With nothing to migrate, it returns before any key block is reserved or any row is
            // inserted.
            if (spaceRoleData.Count == 0)
            {
                log.LogInformation("No roles to migrate");
                return;
            }

            log.LogInformation($"Total unique roles across all spaces: {totalRolesNeeded}");

            // New tag sets are placed after all existing ones. On an empty table ISNULL gives 0,
            // so the first new set gets SortOrder 1.
            var currentMaxSortOrder =
                commandExecutor.ExecuteScalar<int>("SELECT ISNULL(MAX(SortOrder), 0) FROM TagSet");

            // Keys are reserved once per collection rather than once per space, so the stored
            // procedure is called exactly twice.
            var tagSetIdBlock = AllocateIdBlock(commandExecutor, "TagSet", spaceRoleData.Count);
            var tagIdBlock = AllocateIdBlock(commandExecutor, "Tag", totalRolesNeeded);

            // The code treats the returned value as the last key of the reserved block. Example: 3
            // spaces and a return of 42 give TagSets-40, TagSets-41 and TagSets-42.
            var nextTagSetIdNumber = tagSetIdBlock - spaceRoleData.Count + 1;
            var nextTagIdNumber = tagIdBlock - totalRolesNeeded + 1;

            foreach (var kvp in spaceRoleData)
            {
                var spaceId = kvp.Key;
                var data = kvp.Value;

                currentMaxSortOrder++;

                var tagSetId = $"TagSets-{nextTagSetIdNumber}";
                nextTagSetIdNumber++;

                log.LogInformation($"Processing space {spaceId} with TagSet {tagSetId}");

                var tagsInThisSpace = data.UniqueRoles.Count;
                // Each space's tags take consecutive numbers starting at nextTagIdNumber, and
                // advancing by that space's role count keeps the spaces' ids from overlapping.
                // Example: spaces with 2 and 3 roles and a start of 10 get Tags-10..11 and
                // Tags-12..14.
                MigrateRolesForSpace(commandExecutor, log, spaceId, data, tagSetId, nextTagIdNumber, currentMaxSortOrder);
                nextTagIdNumber += tagsInThisSpace;
            }
        }

        /// <summary>
        /// Holds one Machine row as read; Roles is the raw pipe-separated string.
        /// </summary>
        private class MachineRecord
        {
            public string Id { get; set; } = string.Empty;
            public string Roles { get; set; } = string.Empty;
            public string SpaceId { get; set; } = string.Empty;
        }

        /// <summary>
        /// Per-space result of the grouping pass. UniqueRoles is sorted and drives tag creation.
        /// MachineRoleMap maps each machine Id to its split roles and drives the TargetTag rows.
        /// </summary>
        private class SpaceRoleData
        {
            public List<string> UniqueRoles { get; set; } = new();
            public Dictionary<string, List<string>> MachineRoleMap { get; set; } = new();
        }

        /// <summary>
        /// tagIdStart must be the first of UniqueRoles.Count reserved Tag keys. The TagSet row is
        /// inserted before any TargetTag rows.
        /// </summary>
        private void MigrateRolesForSpace(
            IDbCommandExecutor commandExecutor,
            IUpgradeLog log,
            string spaceId,
            SpaceRoleData spaceRoleData,
            string tagSetId,
            long tagIdStart,
            int sortOrder)
        {
            log.LogInformation($"Creating TagSet with {spaceRoleData.UniqueRoles.Count} tags for space {spaceId}");

            // The map is case-insensitive, so a machine's role spelled with different casing from
            // the tag's name still finds its tag.
            var roleToTagIdMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var tags = new List<TagData>();
            var tagIdCounter = 0;

            foreach (var role in spaceRoleData.UniqueRoles)
            {
                // A tag's id joins its tag set id and its own key, e.g. "TagSets-40/Tags-10". Its
                // SortOrder is its position in the sorted role list.
                var tagId = $"Tags-{tagIdStart + tagIdCounter}";
                var canonicalId = $"{tagSetId}/{tagId}";
                var canonicalName = $"{DefaultTagSetName}/{role}";

                tags.Add(new TagData
                {
                    Id = canonicalId,
                    Name = role,
                    CanonicalName = canonicalName,
                    Color = "#333333",
                    SortOrder = tagIdCounter
                });

                roleToTagIdMap[role] = canonicalId;
                tagIdCounter++;
            }

            var jsonData = new
            {
                Description = DefaultTagSetDescription,
                Tags = tags
            };

            // Tags exist only inside the tag set's JSON column; no separate Tag rows are inserted
            // here.
            var defaultTagSetJson = JsonConvert.SerializeObject(jsonData);
            commandExecutor.ExecuteNonQuery(
                @"INSERT INTO TagSet (Id, Name, SpaceId, SortOrder, [Type], Scopes, IsSystem, JSON)
                  VALUES (@id, @name, @spaceId, @sortOrder, @type, @scopes, @isSystem, @json)",
                new Dictionary<string, object>
                {
                    { "id", tagSetId },
                    { "name", DefaultTagSetName },
                    { "spaceId", spaceId },
                    { "sortOrder", sortOrder },
                    { "type", "MultiSelect" },
                    { "scopes", "|Target|" },
                    { "isSystem", 1 },
                    { "json", defaultTagSetJson }
                });

            log.LogInformation($"Created default TagSet {tagSetId} with {tags.Count} tags for space {spaceId}");

            // TagName keeps each machine's own spelling of the role, which may differ in case from
            // the tag's Name.
            var allTargetTagInserts = new List<(string MachineId, string TagId, string TagName)>();

            foreach (var machineRoleEntry in spaceRoleData.MachineRoleMap)
            {
                var machineId = machineRoleEntry.Key;
                var roles = machineRoleEntry.Value;

                foreach (var role in roles)
                {
                    if (roleToTagIdMap.TryGetValue(role, out var tagId))
                    {
                        allTargetTagInserts.Add((machineId, tagId, role));
                    }
                }
            }

            if (allTargetTagInserts.Any())
            {
                // 500 rows of three parameters make 1500 parameters per INSERT. That stays within
                // SQL Server's 2100-parameter limit and its 1000-row limit on a VALUES list.
                const int batchSize = 500;
                for (var i = 0; i < allTargetTagInserts.Count; i += batchSize)
                {
                    var batch = allTargetTagInserts.Skip(i).Take(batchSize).ToList();
                    var parameters = new Dictionary<string, object>();
                    var rows = new List<string>();
                    // Parameter names are numbered from 0 within each batch, because every batch
                    // is its own command.
                    for (var j = 0; j < batch.Count; j++)
                    {
                        parameters[$"machineId{j}"] = batch[j].MachineId;
                        parameters[$"tagId{j}"] = batch[j].TagId;
                        parameters[$"tagName{j}"] = batch[j].TagName;
                        rows.Add($"(@machineId{j}, @tagId{j}, @tagName{j})");
                    }
                    var values = string.Join(",\n", rows);

                    commandExecutor.ExecuteNonQuery($@"
                        INSERT INTO TargetTag (MachineId, TagId, TagName)
                        VALUES {values}
                    ", parameters);
                }

                log.LogInformation($"Created {allTargetTagInserts.Count} TargetTag entries for space {spaceId}");
            }
        }

        /// <summary>
        /// Serialized into the tag set's JSON. Description is never set here, so it stays null.
        /// </summary>
        private class TagData
        {
            public string Id { get; set; } = string.Empty;
            public string Name { get; set; } = string.Empty;
            public string CanonicalName { get; set; } = string.Empty;
            public string? Description { get; set; }
            public string Color { get; set; } = string.Empty;
            public int SortOrder { get; set; }
        }

        /// <summary>
        /// Runs the GetNextKeyBlock stored procedure with collectionName and blockSize and returns
        /// its scalar result as a long.
        /// </summary>
        private long AllocateIdBlock(IDbCommandExecutor commandExecutor, string collectionName, int blockSize)
        {
            return commandExecutor.ExecuteScalar<long>(
                @"EXEC dbo.GetNextKeyBlock @collectionName, @blockSize",
                new Dictionary<string, object>
                {
                    { "collectionName", collectionName },
                    { "blockSize", blockSize }
                });
        }
    }
}

/*
 * Creates the system target tag set in each space that lacks one. Spaces are found with a NOT
 * EXISTS query on the name and IsSystem, one block of ids sized to the number of such spaces is
 * reserved in a single call, and one TagSet row per space is inserted with consecutive ids. When
 * no space is missing the tag set, the script logs and returns without reserving ids.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0716EnsureDefaultTargetTagSetExistsForAllSpaces : UpgradeScript
{
    const string DefaultTagSetName = "[System] Target Tags";
    const string DefaultTagSetDescription = "Default tag set for deployment target tags";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Find all spaces that don't have a default target TagSet
        var spaceIdsMissingDefaultTagSet = commandExecutor.Stream(
                """
                SELECT s.Id
                  FROM Space s
                  WHERE NOT EXISTS (
                      SELECT 1 FROM TagSet ts
                      WHERE ts.SpaceId = s.Id AND ts.Name = @tagSetName AND ts.IsSystem = 1
                  )
                """,
                record => record.GetString(0),
                new Dictionary<string, object> { { "tagSetName", DefaultTagSetName } })
            .ToList();

        if (spaceIdsMissingDefaultTagSet.Count == 0)
        {
            log.LogInformation("All spaces already have a default target TagSet");
            return;
        }

        log.LogInformation($"Found {spaceIdsMissingDefaultTagSet.Count} space(s) missing the default target TagSet");

        // Allocate a block of IDs for the TagSets
        var firstId = AllocateIdBlock(commandExecutor, "TagSet", spaceIdsMissingDefaultTagSet.Count) - spaceIdsMissingDefaultTagSet.Count + 1;
        
        foreach (var spaceId in spaceIdsMissingDefaultTagSet)
        {
            var tagSetId = $"TagSets-{firstId}";
            firstId++;

            // The JSON body holds only the description and an empty Tags array; name, type, scopes
            // and the system flag go into their own columns.
            var json = JsonConvert.SerializeObject(new
            {
                Description = DefaultTagSetDescription,
                Tags = new object[0]
            });
            
            commandExecutor.ExecuteNonQuery("""
                                          INSERT INTO TagSet (Id, Name, SpaceId, SortOrder, [Type], Scopes, IsSystem, JSON)
                                                      VALUES (@id, @name, @spaceId, 0, @type, @scopes, @isSystem, @json)
                                          """,
                new Dictionary<string, object>
                {
                    { "id", tagSetId },
                    { "name", DefaultTagSetName },
                    { "spaceId", spaceId },
                    { "type", "MultiSelect" },
                    { "scopes", "|Target|" },
                    { "isSystem", 1 },
                    { "json", json }
                });

            log.LogInformation($"Created default target TagSet {tagSetId} for space {spaceId}");
        }
    }

    long AllocateIdBlock(IDbCommandExecutor commandExecutor, string collectionName, int blockSize)
    {
        // Has the stored procedure reserve blockSize keys for the collection and returns its
        // scalar result as a long.
        return commandExecutor.ExecuteScalar<long>(
            "EXEC dbo.GetNextKeyBlock @collectionName, @blockSize",
            new Dictionary<string, object>
            {
                { "collectionName", collectionName },
                { "blockSize", blockSize }
            });
    }
}

using System.Data;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Finds owners whose frozen variable sets share a version and moves their active set above the
/// highest such version.
/// </summary>
public class Script0705BumpVarSetVersionNumber : UpgradeScript
{
    // This seems to be the only way to find a VariableSet in the DB that is FROZEN
    // and has at least 1 other duplicate variable set that is the same version.
    private const string FindSnapshotQuery =
        @"WITH FrozenDuplicates AS (
    SELECT
        OwnerId,
        Version,
        COUNT(*) AS Cnt,
        ROW_NUMBER() OVER (
            PARTITION BY OwnerId
            ORDER BY Version DESC
        ) AS rn
    FROM VariableSet
    WHERE IsFrozen = 1
    GROUP BY OwnerId, Version
    HAVING COUNT(*) > 1
)
SELECT
    OwnerId,
    Version
FROM FrozenDuplicates
WHERE rn = 1;";

    // find the current variableset version number
    // (need to do this as consuming further rows will break the connection, since ExecuteReader misbehaves when the mapping func is called).
    private const string GetVariableSetQuery =
        @"SELECT OwnerId, Version FROM VariableSet WHERE Id = @id";

    private const string UpdateVariableSetVersionNumber =
        @"UPDATE VariableSet SET Version = @version WHERE Id = @id";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Each owner is handled at most once, because the query returns one row per OwnerId.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        foreach (var snapshot in commandExecutor.Stream(
                     FindSnapshotQuery,
                     ToVariableSetRecord))
        {
            // The active set's Id is assumed to be "variableset-" followed by the OwnerId.
            var variableSetId = $"variableset-{snapshot.OwnerId}";
            VariableSetRecord? activeVariableSetVersion = null;
            // If no row has that Id, the value stays null and the owner is skipped.
            commandExecutor.ExecuteReader(
                GetVariableSetQuery,
                reader => { activeVariableSetVersion = ToVariableSetRecord(reader); },
                new Dictionary<string, object> { { "id", variableSetId } });

            // For example, frozen duplicates at version 7 and an active set at 7 move the active
            // set to 8; an active set already at 9 is left alone.
            if (activeVariableSetVersion is not null && activeVariableSetVersion.Version <= snapshot.Version)
            {
                // the active variableSet is the same or older than the frozen snapshot, ensure we bump the active one
                log.LogInformation(
                    $"Bumping version for variableset-{snapshot.OwnerId} from {activeVariableSetVersion.Version} to {snapshot.Version + 1}");
                commandExecutor.ExecuteNonQuery(
                    UpdateVariableSetVersionNumber,
                    new Dictionary<string, object>
                    {
                        { "version", snapshot.Version + 1 },
                        { "id", variableSetId }
                    });
            }
        }
    }
    
    /// <summary>
    /// Expects OwnerId in column 0 and Version in column 1, so both queries must keep that column
    /// order.
    /// </summary>
    private VariableSetRecord ToVariableSetRecord(IDataRecord record) =>
        new() { OwnerId = record.GetString(0), Version = record.GetInt32(1) };
    
    private record VariableSetRecord()
    {
        public string OwnerId { get; set; }
        public int Version { get; set; } 
    }
}

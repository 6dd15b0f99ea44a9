/*
 * Adds a Type discriminator to each TentacleRetentionPolicy on Lifecycles, once in exported JSON
 * documents and once in the Lifecycle table's Json column, for the top-level policy and for the
 * policy in each Phases element. Policies that keep forever or keep zero get "Default" at top
 * level and "Forever" in a phase; those with a set quantity get "Count". The export path fills in
 * only a missing Type, while UpgradeSql runs two top-level updates and then two passes that patch
 * phases by array index.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0578AddTypeDiscriminatorToTentacleRetentionPolicy : UpgradeScript
{
    /// <summary>
    /// Each Lifecycle document is parsed, edited in place through its JToken tree and saved under
    /// the same DocumentId only when some policy gained a Type.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        foreach (var document in exportSet.GetAll("Lifecycle"))
        {
            var model = document.ParseJson();
            var modelUpdated = false;

            // Update top-level TentacleRetentionPolicy if present
            var tentacleRetentionPolicy = model["TentacleRetentionPolicy"];
            // HasValues is false for a JSON null or an empty object, so those stay untyped, and
            // the Type check keeps a rerun from overwriting an existing value; the token belongs
            // to model, so setting its Type changes the JSON that is saved.
            if (tentacleRetentionPolicy != null && tentacleRetentionPolicy.HasValues && tentacleRetentionPolicy["Type"] == null)
            {
                var shouldKeepForever = tentacleRetentionPolicy.Value<bool>("ShouldKeepForever");
                var quantityToKeep = tentacleRetentionPolicy.Value<int>("QuantityToKeep");

                // Example: ShouldKeepForever false with QuantityToKeep 0 gives "Default", and
                // false with 5 gives "Count".
                if (shouldKeepForever || quantityToKeep == 0)
                {
                    tentacleRetentionPolicy["Type"] = "Default";
                }
                else
                {
                    tentacleRetentionPolicy["Type"] = "Count";
                }

                modelUpdated = true;
            }

            // Update phases if present
            var phases = model["Phases"];
            if (phases != null)
            {
                foreach (var phase in phases)
                {
                    var phaseTentacleRetentionPolicy = phase["TentacleRetentionPolicy"];
                    if (phaseTentacleRetentionPolicy != null && phaseTentacleRetentionPolicy.HasValues && phaseTentacleRetentionPolicy["Type"] == null)
                    {
                        var shouldKeepForever = phaseTentacleRetentionPolicy.Value<bool>("ShouldKeepForever");
                        var quantityToKeep = phaseTentacleRetentionPolicy.Value<int>("QuantityToKeep");

                        // Same test as the top level, but this case is labelled "Forever", the
                        // string the phase SQL pass also writes.
                        if (shouldKeepForever || quantityToKeep == 0)
                        {
                            phaseTentacleRetentionPolicy["Type"] = "Forever";
                        }
                        else
                        {
                            phaseTentacleRetentionPolicy["Type"] = "Count";
                        }

                        modelUpdated = true;
                    }
                }
            }

            if (modelUpdated)
            {
                exportSet.SaveExportSetFile(document.DocumentId, model.ToJsonString());
            }
        }
    }

    /// <summary>
    /// The two top-level updates have disjoint filters. ShouldKeepForever 'false' with
    /// QuantityToKeep '0' matches only the "Default" update. ISNULL turns a missing quantity into
    /// '', which is not '0', so a 'false' flag with no quantity gets "Count". A row with no
    /// ShouldKeepForever and a non-zero quantity matches neither.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Adding Type discriminator to TentacleRetentionPolicy JSON in Lifecycle table");

        // Update top-level TentacleRetentionPolicy for Lifecycles
        // First: Update entries with ShouldKeepForever = true or QuantityToKeep = 0 to "Default"
        commandExecutor.ExecuteNonQuery(@"    UPDATE Lifecycle
    SET Json = JSON_MODIFY(Json, '$.TentacleRetentionPolicy.Type', 'Default')
    WHERE JSON_VALUE(Json, '$.TentacleRetentionPolicy.ShouldKeepForever') = 'true'
       OR JSON_VALUE(Json, '$.TentacleRetentionPolicy.QuantityToKeep') = '0'");

        // Second: Update entries with ShouldKeepForever = false and a non-zero QuantityToKeep to "Count"
        commandExecutor.ExecuteNonQuery(@"    UPDATE Lifecycle
    SET Json = JSON_MODIFY(Json, '$.TentacleRetentionPolicy.Type', 'Count')
    WHERE JSON_VALUE(Json, '$.TentacleRetentionPolicy.ShouldKeepForever') = 'false'
      AND ISNULL(JSON_VALUE(Json, '$.TentacleRetentionPolicy.QuantityToKeep'), '') <> '0'");

        // Matching (lifecycle Id, phase index) pairs are gathered into a table variable first,
        // then a cursor patches one phase at a time through a path that names its index. STR pads
        // the index with leading spaces and LTRIM removes them, so index 2 gives
        // '$.Phases[2].TentacleRetentionPolicy.Type'. That path is spliced into dynamic SQL, and
        // the Id is passed to sp_executesql as a parameter.
        commandExecutor.ExecuteNonQuery(@"    DECLARE @phases TABLE(LifecycleId NVARCHAR(50), PhaseIndex INT)
    
    INSERT INTO @phases
    SELECT l.Id, phase_index.[key]
    FROM Lifecycle l
    CROSS APPLY OPENJSON(JSON_QUERY(l.Json, '$.Phases')) phase_index
    WHERE JSON_VALUE(phase_index.value, '$.TentacleRetentionPolicy.ShouldKeepForever') = 'true'
       OR JSON_VALUE(phase_index.value, '$.TentacleRetentionPolicy.QuantityToKeep') = '0'
    
    DECLARE phasesCursor CURSOR FOR SELECT LifecycleId, PhaseIndex FROM @phases;
    OPEN phasesCursor;
    
    DECLARE @lifecycleId NVARCHAR(50), @phaseIndex INT
    FETCH NEXT FROM phasesCursor INTO @lifecycleId, @phaseIndex
    
    WHILE @@FETCH_STATUS = 0
    BEGIN
        DECLARE @path1 NVARCHAR(200) = '$.Phases[' + LTRIM(STR(@phaseIndex)) + '].TentacleRetentionPolicy.Type'
        DECLARE @updateSQL1 NVARCHAR(MAX) = N'
            UPDATE Lifecycle
            SET Json = JSON_MODIFY(Json, ''' + @path1 + ''', ''Forever'')
            WHERE Id = @id'
        EXEC sp_executesql @updateSQL1, N'@id NVARCHAR(50)', @id = @lifecycleId
        
        FETCH NEXT FROM phasesCursor INTO @lifecycleId, @phaseIndex
    END
    
    CLOSE phasesCursor;
    DEALLOCATE phasesCursor;");

        // TRY_CAST turns a missing or non-numeric quantity into NULL, which fails the > 0 test, so
        // such phases get no Type from this pass.
        commandExecutor.ExecuteNonQuery(@"    DECLARE @countPhases TABLE(LifecycleId NVARCHAR(50), PhaseIndex INT)
    
    INSERT INTO @countPhases
    SELECT l.Id, phase_index.[key]
    FROM Lifecycle l
    CROSS APPLY OPENJSON(JSON_QUERY(l.Json, '$.Phases')) phase_index
    WHERE JSON_VALUE(phase_index.value, '$.TentacleRetentionPolicy.ShouldKeepForever') = 'false'
      AND TRY_CAST(JSON_VALUE(phase_index.value, '$.TentacleRetentionPolicy.QuantityToKeep') AS INT) > 0
    
    DECLARE countPhasesCursor CURSOR FOR SELECT LifecycleId, PhaseIndex FROM @countPhases;
    OPEN countPhasesCursor;
    
    DECLARE @countLifecycleId NVARCHAR(50), @countPhaseIndex INT
    FETCH NEXT FROM countPhasesCursor INTO @countLifecycleId, @countPhaseIndex
    
    WHILE @@FETCH_STATUS = 0
    BEGIN
        DECLARE @path2 NVARCHAR(200) = '$.Phases[' + LTRIM(STR(@countPhaseIndex)) + '].TentacleRetentionPolicy.Type'
        DECLARE @updateSQL2 NVARCHAR(MAX) = N'
            UPDATE Lifecycle
            SET Json = JSON_MODIFY(Json, ''' + @path2 + ''', ''Count'')
            WHERE Id = @id'
        EXEC sp_executesql @updateSQL2, N'@id NVARCHAR(50)', @id = @countLifecycleId
        
        FETCH NEXT FROM countPhasesCursor INTO @countLifecycleId, @countPhaseIndex
    END
    
    CLOSE countPhasesCursor;
    DEALLOCATE countPhasesCursor;");

        log.LogInformation("Successfully added Type discriminator to TentacleRetentionPolicy JSON");
    }
}

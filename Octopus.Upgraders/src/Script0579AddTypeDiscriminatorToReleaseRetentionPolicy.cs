/*
 * Adds a Type discriminator to each ReleaseRetentionPolicy on Lifecycles, both in exported JSON
 * documents and in the Lifecycle table's Json column, covering the top-level policy and the policy
 * in each Phases element. A policy that keeps forever or keeps zero becomes "Default" at top level
 * and "Forever" in a phase, and one that keeps a limited number becomes "Count". The export path
 * only fills in a missing Type, while UpgradeSql rewrites Type on matching rows through two
 * top-level updates and two cursor passes over phase indexes.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0579AddTypeDiscriminatorToReleaseRetentionPolicy : UpgradeScript
{
    /// <summary>
    /// Parses each Lifecycle document, changes its tokens in place and saves it back under the same
    /// DocumentId only when some policy gained a Type.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        foreach (var document in exportSet.GetAll("Lifecycle"))
        {
            var model = document.ParseJson();
            var modelUpdated = false;

            // Update top-level ReleaseRetentionPolicy if present
            var releaseRetentionPolicy = model["ReleaseRetentionPolicy"];
            // A JSON null or empty object has no values and is skipped, as is a policy that
            // already has a Type, so rerunning the export upgrade leaves the document unchanged.
            if (releaseRetentionPolicy != null && releaseRetentionPolicy.HasValues && releaseRetentionPolicy["Type"] == null)
            {
                var shouldKeepForever = releaseRetentionPolicy.Value<bool>("ShouldKeepForever");
                var quantityToKeep = releaseRetentionPolicy.Value<int>("QuantityToKeep");

                // Example: ShouldKeepForever true with QuantityToKeep 30 gives "Default" because
                // the forever flag is checked first, and false with 30 gives "Count".
                if (shouldKeepForever || quantityToKeep == 0)
                {
                    releaseRetentionPolicy["Type"] = "Default";
                }
                else
                {
                    releaseRetentionPolicy["Type"] = "Count";
                }

                modelUpdated = true;
            }

            // Update phases if present
            var phases = model["Phases"];
            if (phases != null)
            {
                // Each phase is handled on its own; Type is written into the phase's policy
                // object, which is part of model, so nothing has to be copied back before saving.
                foreach (var phase in phases)
                {
                    var phaseReleaseRetentionPolicy = phase["ReleaseRetentionPolicy"];
                    if (phaseReleaseRetentionPolicy != null && phaseReleaseRetentionPolicy.HasValues && phaseReleaseRetentionPolicy["Type"] == null)
                    {
                        var shouldKeepForever = phaseReleaseRetentionPolicy.Value<bool>("ShouldKeepForever");
                        var quantityToKeep = phaseReleaseRetentionPolicy.Value<int>("QuantityToKeep");

                        // Phases use "Forever" for the same case that the top level labels
                        // "Default"; the SQL phase pass writes the same string.
                        if (shouldKeepForever || quantityToKeep == 0)
                        {
                            phaseReleaseRetentionPolicy["Type"] = "Forever";
                        }
                        else
                        {
                            phaseReleaseRetentionPolicy["Type"] = "Count";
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
    /// The filters in each pair do not overlap. ShouldKeepForever 'false' with quantity '0' matches
    /// only the first, and TRY_CAST turns a missing or non-numeric quantity into NULL, which fails
    /// &gt; 0, so such rows get no Type. For phases, matching (lifecycle Id, index) pairs are
    /// gathered into a table variable, then a cursor builds one path per index. STR pads 3 with
    /// leading spaces and LTRIM trims them, giving '$.Phases[3].ReleaseRetentionPolicy.Type', which
    /// is spliced into dynamic SQL with the Id passed as a parameter.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Adding Type discriminator to ReleaseRetentionPolicy JSON in Lifecycle table");

        // Update top-level ReleaseRetentionPolicy for Lifecycles
        // First: Update entries with ShouldKeepForever = true OR QuantityToKeep = 0 to "Default"
        commandExecutor.ExecuteNonQuery(@"    UPDATE Lifecycle
    SET Json = JSON_MODIFY(Json, '$.ReleaseRetentionPolicy.Type', 'Default')
    WHERE JSON_VALUE(Json, '$.ReleaseRetentionPolicy.ShouldKeepForever') = 'true'
       OR JSON_VALUE(Json, '$.ReleaseRetentionPolicy.QuantityToKeep') = '0'");

        // Second: Update entries with ShouldKeepForever = false AND QuantityToKeep > 0 to "Count"
        commandExecutor.ExecuteNonQuery(@"    UPDATE Lifecycle
    SET Json = JSON_MODIFY(Json, '$.ReleaseRetentionPolicy.Type', 'Count')
    WHERE JSON_VALUE(Json, '$.ReleaseRetentionPolicy.ShouldKeepForever') = 'false'
      AND TRY_CAST(JSON_VALUE(Json, '$.ReleaseRetentionPolicy.QuantityToKeep') AS INT) > 0");

        // Update phase-level ReleaseRetentionPolicy for Lifecycles - ForeverPhases
        // First: Update ForeverPhases with Forever Type
        commandExecutor.ExecuteNonQuery(@"    DECLARE @phases TABLE(LifecycleId NVARCHAR(50), PhaseIndex INT)
    
    INSERT INTO @phases
    SELECT l.Id, phase_index.[key]
    FROM Lifecycle l
    CROSS APPLY OPENJSON(JSON_QUERY(l.Json, '$.Phases')) phase_index
    WHERE JSON_VALUE(phase_index.value, '$.ReleaseRetentionPolicy.ShouldKeepForever') = 'true'
       OR JSON_VALUE(phase_index.value, '$.ReleaseRetentionPolicy.QuantityToKeep') = '0'
    
    DECLARE phasesCursor CURSOR FOR SELECT LifecycleId, PhaseIndex FROM @phases;
    OPEN phasesCursor;
    
    DECLARE @lifecycleId NVARCHAR(50), @phaseIndex INT
    FETCH NEXT FROM phasesCursor INTO @lifecycleId, @phaseIndex
    
    WHILE @@FETCH_STATUS = 0
    BEGIN
        DECLARE @path1 NVARCHAR(200) = '$.Phases[' + LTRIM(STR(@phaseIndex)) + '].ReleaseRetentionPolicy.Type'
        DECLARE @updateSQL1 NVARCHAR(MAX) = N'
            UPDATE Lifecycle
            SET Json = JSON_MODIFY(Json, ''' + @path1 + ''', ''Forever'')
            WHERE Id = @id'
        EXEC sp_executesql @updateSQL1, N'@id NVARCHAR(50)', @id = @lifecycleId
        
        FETCH NEXT FROM phasesCursor INTO @lifecycleId, @phaseIndex
    END
    
    CLOSE phasesCursor;
    DEALLOCATE phasesCursor;");

        // Second: Update phases with ShouldKeepForever = false AND QuantityToKeep > 0 to Count Type
        commandExecutor.ExecuteNonQuery(@"    DECLARE @countPhases TABLE(LifecycleId NVARCHAR(50), PhaseIndex INT)
    
    INSERT INTO @countPhases
    SELECT l.Id, phase_index.[key]
    FROM Lifecycle l
    CROSS APPLY OPENJSON(JSON_QUERY(l.Json, '$.Phases')) phase_index
    WHERE JSON_VALUE(phase_index.value, '$.ReleaseRetentionPolicy.ShouldKeepForever') = 'false'
      AND TRY_CAST(JSON_VALUE(phase_index.value, '$.ReleaseRetentionPolicy.QuantityToKeep') AS INT) > 0
    
    DECLARE countPhasesCursor CURSOR FOR SELECT LifecycleId, PhaseIndex FROM @countPhases;
    OPEN countPhasesCursor;
    
    DECLARE @countLifecycleId NVARCHAR(50), @countPhaseIndex INT
    FETCH NEXT FROM countPhasesCursor INTO @countLifecycleId, @countPhaseIndex
    
    WHILE @@FETCH_STATUS = 0
    BEGIN
        DECLARE @path2 NVARCHAR(200) = '$.Phases[' + LTRIM(STR(@countPhaseIndex)) + '].ReleaseRetentionPolicy.Type'
        DECLARE @updateSQL2 NVARCHAR(MAX) = N'
            UPDATE Lifecycle
            SET Json = JSON_MODIFY(Json, ''' + @path2 + ''', ''Count'')
            WHERE Id = @id'
        EXEC sp_executesql @updateSQL2, N'@id NVARCHAR(50)', @id = @countLifecycleId
        
        FETCH NEXT FROM countPhasesCursor INTO @countLifecycleId, @countPhaseIndex
    END
    
    CLOSE countPhasesCursor;
    DEALLOCATE countPhasesCursor;");

        log.LogInformation("Successfully added Type discriminator to ReleaseRetentionPolicy JSON");
    }
}

/*
 * Turns ToggleSegment rows into key/value pairs: the Segment column becomes Key, and a Value
 * column is added, set to '' for existing rows and made NOT NULL. Finally, the primary key is
 * rebuilt over FeatureId, DeploymentEnvironmentId, Key and Value.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0453FeatureToggleSegmentsAsKeyValuePairs : UpgradeScript
{
    private const string AddValueColumn = @"EXEC sp_rename 'ToggleSegment.Segment', 'Key', 'COLUMN';
                      
ALTER TABLE [dbo].[ToggleSegment]
ADD [Value] nvarchar(200);";

    /// <summary>
    /// Gives every existing row a value so the NOT NULL change that follows succeeds; a row that
    /// had Segment 'x' ends up as Key 'x', Value ''.
    /// </summary>
    private const string SetDefaultValue = @"UPDATE [dbo].[ToggleSegment] SET [Value] = ''";

    private const string SetNotNull = @"ALTER TABLE [dbo].[ToggleSegment]
ALTER COLUMN [Value] nvarchar(200) NOT NULL;";

    /// <summary>
    /// With Value in the key, one feature and environment can hold several rows with the same Key
    /// and different Values.
    /// </summary>
    private const string ModifyPrimaryKeyToIncludeValue = @"ALTER TABLE [dbo].[ToggleSegment]
DROP CONSTRAINT [PK_ToggleSegment];

ALTER TABLE [dbo].[ToggleSegment]
ADD CONSTRAINT [PK_ToggleSegment] PRIMARY KEY NONCLUSTERED ([FeatureId], [DeploymentEnvironmentId], [Key], [Value]);";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(AddValueColumn);
        commandExecutor.ExecuteNonQuery(SetDefaultValue);
        commandExecutor.ExecuteNonQuery(SetNotNull);
        commandExecutor.ExecuteNonQuery(ModifyPrimaryKeyToIncludeValue);
    }
}

/*
 * Makes ArgoCDApplication.Annotations non-nullable, first backfilling NULL values with an empty
 * JSON object.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0594ChangeArgoCDApplicationAnnotationsToNonNullable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    } 
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Has to run before the ALTER below: changing the column to NOT NULL fails while any row
        // still holds NULL.
        commandExecutor.ExecuteNonQuery(@"UPDATE [ArgoCDApplication]
SET [Annotations] = '{}'
WHERE [Annotations] IS NULL");

        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplication]
ALTER COLUMN [Annotations] NVARCHAR(MAX) NOT NULL");
    }
}

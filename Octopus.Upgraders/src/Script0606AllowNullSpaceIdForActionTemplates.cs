/*
 * Makes SpaceId nullable on the ActionTemplate and ActionTemplateVersion tables and leaves export
 * sets as they are.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0606AllowNullSpaceIdForActionTemplates : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The NVARCHAR(50) type is restated and stays the same, so only nullability changes and
        // existing values are kept.
        commandExecutor.ExecuteNonQuery("ALTER TABLE dbo.ActionTemplate ALTER COLUMN [SpaceId] NVARCHAR(50) NULL");
        commandExecutor.ExecuteNonQuery("ALTER TABLE dbo.ActionTemplateVersion ALTER COLUMN [SpaceId] NVARCHAR(50) NULL");
    }
}

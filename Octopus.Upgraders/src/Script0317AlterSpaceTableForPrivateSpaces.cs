using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0317AlterSpaceTableForPrivateSpaces : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Name's unique constraint is dropped, then Name becomes nullable (its nullability cannot
        // change while the constraint uses it), so several spaces may share a name or have none.
        // Existing spaces are marked not private.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[Space] DROP CONSTRAINT [UQ_SpaceNameUnique]
");
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[Space] 
ALTER COLUMN [Name] nvarchar(20) NULL
");
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[Space] 
ADD [IsPrivate] bit NOT NULL
CONSTRAINT DF_SpaceIsPrivate DEFAULT 0
");
    }
}

/*
 * Creates the DeploymentFreeze table, one row per freeze window, with StartDate and EndDate stored
 * as offset-aware times.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0412AddDeploymentFreezeTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // ProjectIds and EnvironmentIds are nvarchar(max) text columns, so each row stores its
            // whole set of ids as one value rather than in join tables. The server sets
            // DataVersion.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeploymentFreeze](
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentFreeze_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [StartDate] [datetimeoffset](7) NOT NULL,
    [EndDate] [datetimeoffset](7) NOT NULL,
    [ProjectIds] [nvarchar](max) NOT NULL,
    [EnvironmentIds] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");
        }
    }
}

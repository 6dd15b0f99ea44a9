/*
 * Creates the DurableDeploymentExecution table, which ties a named JSON record to a server task.
 * Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0391AddDurableDeploymentExecutionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Every row must reference an existing ServerTask. Deleting that task cascades and removes
        // its rows here. The constraints are named PK_DurableDeployment_Id and
        // FK_DurableDeployment_ServerTaskId rather than after the full table name.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DurableDeploymentExecution] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DurableDeployment_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [Created] [datetimeoffset](7) NOT NULL,
    [ServerTaskId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [FK_DurableDeployment_ServerTaskId] FOREIGN KEY ([ServerTaskId]) REFERENCES [dbo].[ServerTask] ([Id]) ON DELETE CASCADE)");
    }
}

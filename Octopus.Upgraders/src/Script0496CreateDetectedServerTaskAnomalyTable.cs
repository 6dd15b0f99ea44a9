/*
 * Creates the DetectedServerTaskAnomaly table, whose rows link a project and a server task to
 * anomaly data stored as nvarchar(max) text.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0496CreateDetectedServerTaskAnomalyTable : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // ON DELETE CASCADE removes a project's anomaly rows when that project row is deleted.
        // DataVersion is a timestamp (rowversion) column that SQL Server changes on every update
        // of the row.
        commandExecutor.ExecuteNonQuery("""

CREATE TABLE [dbo].[DetectedServerTaskAnomaly] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DetectedServerTaskAnomaly_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [DetectedAnomalies] [nvarchar](max) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [ServerTaskName] [nvarchar](50) NOT NULL,
    [ServerTaskId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [FK_DetectedServerTaskAnomaly_ProjectId] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE
)
"""
        );
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}

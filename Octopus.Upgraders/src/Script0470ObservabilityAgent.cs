/*
 * Creates the ObservabilityAgent table, keyed by Id, with a uniqueness rule over SpaceId and
 * InstallationId; export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0470ObservabilityAgent : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The unique constraint lets the same InstallationId appear in different spaces but
            // only once within one space. DataVersion is a timestamp (rowversion) that the server
            // sets on every insert and update.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ObservabilityAgent] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_ObservabilityAgent_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [Name]              [nvarchar](200) NOT NULL,
    [InstallationId]    UNIQUEIDENTIFIER NOT NULL,
    [Thumbprint]        [nvarchar](128) NOT NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL
)
ALTER TABLE [dbo].[ObservabilityAgent] ADD CONSTRAINT [UQ_ObservabilityAgentInstallationIdUniquePerSpace] UNIQUE
(
    [SpaceId],
    [InstallationId]
)");
        }
    }
}

/*
 * Moves the authentication data of each Kubernetes monitor out of KubernetesMonitor into a new
 * GrpcClient table and links the two tables by key. UpgradeSql creates GrpcClient and copies one
 * row per monitor into it. It then renames the monitor's InstallationId to GrpcClientId and points
 * it at the new table with a foreign key. Finally it drops the old token column with its
 * constraints and adds a new per-space uniqueness rule. The order is required: the copy reads
 * AuthenticationTokenHashed before that column is dropped, and the foreign key needs the copied
 * GrpcClient rows to exist.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0554AddGrpcClientTableAndMigratedKubernetesMonitorAuthData : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("CREATE TABLE [dbo].[GrpcClient]\n" +
                                            "(\n" +
                                            "    [ClientId] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [PK_GrpcClient_ClientId] PRIMARY KEY CLUSTERED,\n" +
                                            "    [AuthenticationTokenHashed] NVARCHAR(200) NOT NULL,\n" +
                                            "    [ClientType] NVARCHAR(50) NOT NULL,\n" +
                                            "    [LastModified] [datetimeoffset](7) NOT NULL,\n" +
                                            "    [DataVersion] [timestamp] NOT NULL\n" +
                                            ")");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[GrpcClient]\n" +
                                            "ADD CONSTRAINT\n" +
                                            "    [UQ_GrpcClient_ClientId] UNIQUE ([ClientId])");
            // Each monitor's InstallationId becomes a ClientId, tagged with ClientType
            // 'KubernetesMonitor', and SQL Server fills DataVersion itself because it is a
            // timestamp column. Two monitors with the same InstallationId would make this insert
            // fail on the primary key.
            commandExecutor.ExecuteNonQuery("INSERT INTO [dbo].[GrpcClient] ([ClientId],[AuthenticationTokenHashed],[ClientType],[LastModified])\n" +
                                            "SELECT km.[InstallationId], km.[AuthenticationTokenHashed],  'KubernetesMonitor', GETDATE()\n" +
                                            "FROM [dbo].[KubernetesMonitor] km");
            // sp_rename keeps the column's values, so each monitor still holds the id of the
            // GrpcClient row that was copied from it.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename '[dbo].[KubernetesMonitor].[InstallationId]', 'GrpcClientId','COLUMN'");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[KubernetesMonitor]\n" +
                                            "ADD CONSTRAINT [FK_KubernetesMonitor_GrpcClientId] FOREIGN KEY ([GrpcClientId]) REFERENCES [dbo].[GrpcClient]([ClientId])");
            // Both constraints cover columns that are dropped or renamed here. The token
            // constraint has to go before its column can be dropped in the next statement.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[KubernetesMonitor]\n" +
                                            "DROP CONSTRAINT [UQ_KubernetesMonitorAuthenticationTokenUnique],\n" +
                                            "                [UQ_KubernetesMonitorInstallationIdUniquePerSpace]");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[KubernetesMonitor]\n" +
                                            "DROP COLUMN [AuthenticationTokenHashed]");
            // Restores the per-space uniqueness rule under the renamed column, so one GrpcClientId
            // can appear at most once per SpaceId.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[KubernetesMonitor]\n" +
                                            "ADD CONSTRAINT [UQ_KubernetesMonitorGrpcClientIdUniquePerSpace] UNIQUE ([GrpcClientId],[SpaceId])");
        }
    }
}

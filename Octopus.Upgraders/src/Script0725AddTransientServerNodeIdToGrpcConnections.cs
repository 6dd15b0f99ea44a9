using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Replaces the primary key `PK_ActiveGrpcStreamConnection_Id` on the Id column of the ActiveGrpcStreamConnection table
    /// with
    /// UQ_ActiveGrpcStreamConnection_StreamConnectionId_TransientServerNodeId_Type UNIQUE (StreamConnectionId, TransientServerNodeId, Type)
    /// by:
    /// - dropping the existing constraint, 
    /// - renaming the Id column to StreamConnectionId,
    /// - adding a new GUID Id column and generating new GUIDs for existing rows,
    /// - re-adding the primary key on Id,
    /// - adding a TransientServerNodeId column to store the transient uuid assigned to the server node
    /// - adding a unique constraint on (StreamConnectionId, TransientServerNodeId, Type)
    /// Note: will update existing ActiveGrpcStreamConnection rows with TransientServerNodeId = 00000000-0000-0000-0000-000000000000
    /// </summary>
    public class Script0725AddTransientServerNodeIdToGrpcConnections : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The steps must run in this order. The primary key must be dropped before Id can be
        /// renamed, and the new Id column must be filled before it can be made NOT NULL and keyed.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Drop constraints on Id column
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] DROP CONSTRAINT [PK_ActiveGrpcStreamConnection_Id]");

            // Rename  Id column to StreamConnectionId
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename 'dbo.ActiveGrpcStreamConnection.Id', 'StreamConnectionId', 'COLUMN'");

            // To generate a primary key, we need to add a GUID column
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD [Id] UNIQUEIDENTIFIER NULL");
            // Each existing row gets a random GUID, so the new primary key can be created without
            // duplicate values.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[ActiveGrpcStreamConnection] SET [Id] = NEWID() WHERE [Id] IS NULL");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ALTER COLUMN [Id] UNIQUEIDENTIFIER NOT NULL");

            // Re-add primary key constraint to GUID
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD CONSTRAINT [PK_ActiveGrpcStreamConnection_Id] PRIMARY KEY CLUSTERED ([Id])");

            // Add a new TransientServerNodeId column to store the transient uuid assigned to the server node
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD [TransientServerNodeId] UNIQUEIDENTIFIER NULL");
            // Every existing row gets the same all-zero value. This stays unique only because
            // StreamConnectionId and Type together were already unique under the old key.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[ActiveGrpcStreamConnection]
SET [TransientServerNodeId] = '00000000-0000-0000-0000-000000000000'
WHERE [TransientServerNodeId] IS NULL");
            // Make the TransientServerNodeId column NOT NULL after populating existing rows
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ALTER COLUMN [TransientServerNodeId] UNIQUEIDENTIFIER NOT NULL");

            // Add new unique constraint on the key
            commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE NONCLUSTERED INDEX [UQ_ActiveGrpcStreamConnection_StreamConnectionId_TransientServerNodeId_Type]
ON [dbo].[ActiveGrpcStreamConnection] ([StreamConnectionId], [TransientServerNodeId], [Type])");
        }
    }
}

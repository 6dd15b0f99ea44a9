/*
 * Creates ActiveGrpcStreamConnection, keyed by connection Id plus Type and holding a LastSeen
 * timestamp with its own index; export sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0618CreateActiveGrpcStreamConnectionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var createTableSql = @"CREATE TABLE [dbo].[ActiveGrpcStreamConnection]
(
    [Id] NVARCHAR(50) NOT NULL,
    [Type] NVARCHAR(400) NOT NULL,
    [LastSeen] [datetimeoffset](7) NOT NULL
)";

        commandExecutor.ExecuteNonQuery(createTableSql);

        // The key is composite, so one Id may appear once for each Type. It is added by a separate
        // command after the table exists.
        var addConstraintSql = @"ALTER TABLE [dbo].[ActiveGrpcStreamConnection] ADD CONSTRAINT [PK_ActiveGrpcStreamConnection_Id] PRIMARY KEY CLUSTERED ([Id], [Type])";

        commandExecutor.ExecuteNonQuery(addConstraintSql);
        
        // The nonclustered index on LastSeen lets queries filter or sort by that timestamp without
        // scanning the clustered key.
        var createIndexSql = @"CREATE NONCLUSTERED INDEX [IX_ActiveGrpcStreamConnection_LastSeen] ON [dbo].[ActiveGrpcStreamConnection]
(
    [LastSeen] ASC
)";
        
        commandExecutor.ExecuteNonQuery(createIndexSql);
    }
}

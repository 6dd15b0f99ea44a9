/*
 * Schema upgrade that adds a table holding an ArgoCD application sync record per interruption,
 * then drops InterruptionArgoCDApplicationSourceCommitSha; export sets are left unchanged.
 * UpgradeSql runs three statements in order: create the table, add a unique index, drop the old
 * table.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0722RefactorInterruptArgoCDApplicationSync : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            return;
           
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // ApplicationSources is NOT NULL, so every insert must supply it. DataVersion is a
            // ROWVERSION, which SQL Server sets on each write.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[InterruptionArgoCDApplicationSync](
[SpaceId] nvarchar(50) NOT NULL,
[Id] uniqueidentifier NOT NULL,
[InterruptionId] nvarchar(50) NOT NULL,
[TimeoutSeconds] int NULL,
[ApplicationSources] nvarchar(max) NOT NULL,
[LastModified] DATETIMEOFFSET(7) NOT NULL,
[DataVersion] ROWVERSION NOT NULL,
CONSTRAINT [PK_InterruptionArgoCDApplicationSync_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
CONSTRAINT [FK_InterruptionArgoCDApplicationSync_Interruption_InterruptionId] FOREIGN KEY ([InterruptionId]) REFERENCES [dbo].[Interruption] ([Id])
)");
            // The unique index allows at most one row per InterruptionId, so a second insert for
            // the same interruption fails.
            commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE INDEX [UQ_InterruptionArgoCDApplicationSync_InterruptionId] ON [dbo].[InterruptionArgoCDApplicationSync] ([InterruptionId]);
");
            
            commandExecutor.ExecuteNonQuery(@"DROP TABLE [dbo].[InterruptionArgoCDApplicationSourceCommitSha]");
            

        }
    }
}

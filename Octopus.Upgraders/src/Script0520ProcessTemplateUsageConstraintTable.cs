/*
 * Creates dbo.ProcessTemplateUsageConstraint, which pairs a ProcessTemplateShare with a SpaceId.
 * The composite primary key allows each pair only once. Because of the foreign key,
 * dbo.ProcessTemplateShare must already exist, and ON DELETE CASCADE removes a share's rows when
 * that share is deleted. SpaceId has no foreign key, so it is not checked against any table.
 * Export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0520ProcessTemplateUsageConstraintTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""

                                                CREATE TABLE [dbo].[ProcessTemplateUsageConstraint] (
                                                [ProcessTemplateShareId] NVARCHAR(50) NOT NULL,
                                                [SpaceId] NVARCHAR(50) NOT NULL,
                                                CONSTRAINT [PK_ProcessTemplateUsageConstraint] PRIMARY KEY ([ProcessTemplateShareId], [SpaceId]),
                                                CONSTRAINT [FK_ProcessTemplateUsageConstraint_ProcessTemplateShareId] FOREIGN KEY ([ProcessTemplateShareId]) REFERENCES [dbo].[ProcessTemplateShare] ([Id]) ON DELETE CASCADE,
                                            )
                                        """
        );
    }
}

/*
 * Creates the EnvironmentTag table, which links deployment environments to tag ids. The clustered
 * composite key on EnvironmentId and TagId allows each pair only once. Only EnvironmentId has a
 * foreign key, so an environment with tag rows cannot be deleted until those rows are, while TagId
 * is not checked against any table. Export sets are untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0604CreateEnvironmentTagsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {

    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
            @"
                CREATE TABLE [dbo].[EnvironmentTag] (
                    [EnvironmentId] [nvarchar](50) NOT NULL,
                    [TagId] [nvarchar](200) NOT NULL,
                    CONSTRAINT [PK_EnvironmentTag] PRIMARY KEY CLUSTERED
                    (
                        [EnvironmentId] ASC,
                        [TagId] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [FK_EnvironmentTag_DeploymentEnvironment] FOREIGN KEY ([EnvironmentId])
                        REFERENCES [dbo].[DeploymentEnvironment] ([Id])
                )
            ");

        // Separate single-column indexes serve lookups by environment and by tag. The TagId index
        // matters most, because TagId is not the leading column of the key.
        commandExecutor.ExecuteNonQuery(
            @"
                CREATE INDEX [IX_EnvironmentTag_EnvironmentId] ON [dbo].[EnvironmentTag]
                (
                    [EnvironmentId] ASC
                )

                CREATE INDEX [IX_EnvironmentTag_TagId] ON [dbo].[EnvironmentTag]
                (
                    [TagId] ASC
                )
            ");
    }
}

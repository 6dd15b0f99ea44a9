/*
 * Creates two tables of identical shape, FeatureToggleTenantTag and
 * ExcludedFeatureToggleTenantTag, each linking a feature toggle and environment pair to tag
 * canonical ids.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    // ReSharper disable once InconsistentNaming
    public class Script0711AddFeatureToggleTenantTagTables : UpgradeScript
    {
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Both tables are created in a single command. Each primary key spans all three
            // columns, so a tag can appear only once per toggle and environment. Each foreign key
            // requires the toggle and environment pair to already exist in
            // FeatureToggleEnvironment. Tag ids allow 110 characters while the other key columns
            // allow 50.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[FeatureToggleTenantTag]
                (
                    [FeatureToggleId]         [nvarchar](50)  NOT NULL,
                    [DeploymentEnvironmentId] [nvarchar](50)  NOT NULL,
                    [TagCanonicalId]          [nvarchar](110) NOT NULL,
                    CONSTRAINT [PK_FeatureToggleTenantTag]
                        PRIMARY KEY ([FeatureToggleId], [DeploymentEnvironmentId], [TagCanonicalId]),
                    CONSTRAINT [FK_FeatureToggleTenantTag_FeatureToggleEnvironment]
                        FOREIGN KEY ([FeatureToggleId], [DeploymentEnvironmentId])
                        REFERENCES [dbo].[FeatureToggleEnvironment] ([FeatureToggleId], [DeploymentEnvironmentId])
                )

                CREATE TABLE [dbo].[ExcludedFeatureToggleTenantTag]
                (
                    [FeatureToggleId]         [nvarchar](50)  NOT NULL,
                    [DeploymentEnvironmentId] [nvarchar](50)  NOT NULL,
                    [TagCanonicalId]          [nvarchar](110) NOT NULL,
                    CONSTRAINT [PK_ExcludedFeatureToggleTenantTag]
                        PRIMARY KEY ([FeatureToggleId], [DeploymentEnvironmentId], [TagCanonicalId]),
                    CONSTRAINT [FK_ExcludedFeatureToggleTenantTag_FeatureToggleEnvironment]
                        FOREIGN KEY ([FeatureToggleId], [DeploymentEnvironmentId])
                        REFERENCES [dbo].[FeatureToggleEnvironment] ([FeatureToggleId], [DeploymentEnvironmentId])
                )
            ");
        }

        /// <summary>
        /// Export sets are left unchanged; only the SQL step alters anything.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}

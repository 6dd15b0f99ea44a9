/*
 * Adds a clustered primary key on Id to UserExternalProviderSecurityGroup, and adds an index on
 * its UserExternalProviderId column.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0447AddMissingUserKeys : UpgradeScript
    {
        /// <summary>
        /// Adding the key fails if any Id is duplicated or NULL. It also fails if the table already
        /// has a primary key.
        /// </summary>
        private const string AddSecurityGroupPrimaryKey = @"ALTER TABLE [dbo].[UserExternalProviderSecurityGroup]
ADD CONSTRAINT [PK_UserExternalProviderSec] PRIMARY KEY CLUSTERED ([Id])";

        private const string AddForeignKeyIndex = @"CREATE NONCLUSTERED INDEX [IX_UserExternalSecurityGroup_UserExternalProviderId]
ON [dbo].[UserExternalProviderSecurityGroup] ([UserExternalProviderId])";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(AddSecurityGroupPrimaryKey);
            commandExecutor.ExecuteNonQuery(AddForeignKeyIndex);
        }
    }
}

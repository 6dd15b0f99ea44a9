/*
 * Recreates the foreign keys from UserSession to User and from PkceCodeVerifier to UserSession
 * with no ON DELETE clause. SQL Server's default NO ACTION therefore applies, and deleting a
 * parent row that still has children fails.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0723RemoveUserSessionCascades : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Nothing required, all user sessions are immutable.
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Both constraints are dropped first because the new ones reuse the same names.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[UserSession] DROP CONSTRAINT [FK_UserSession_UserId]");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[PkceCodeVerifier] DROP CONSTRAINT [FK_PkceCodeVerifier_UserSessionId]");
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[UserSession]  WITH CHECK ADD  CONSTRAINT [FK_UserSession_UserId] FOREIGN KEY([UserId])
REFERENCES [dbo].[User] ([Id])");
            // WITH NOCHECK skips validating existing PkceCodeVerifier rows, whereas the
            // UserSession key above is checked against current data.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[PkceCodeVerifier]  WITH NOCHECK ADD  CONSTRAINT [FK_PkceCodeVerifier_UserSessionId] FOREIGN KEY([UserSessionId])
REFERENCES [dbo].[UserSession] ([Id])");
        }
    }
}

/*
 * Creates the PkceCodeVerifier table, which stores a code verifier per user session and
 * authorization server; export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    // ReSharper disable once InconsistentNaming
    public class Script0709AddPkceCodeVerifier : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The unique constraint allows at most one verifier per pair of session and
            // authorization server. The foreign key requires UserSessionId to name an existing
            // UserSession row. DataVersion is a timestamp (rowversion) column that SQL Server
            // updates on every write.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[PkceCodeVerifier] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_PkceCodeVerifier_Id] PRIMARY KEY CLUSTERED,
    [UserId] [nvarchar](50) NOT NULL,
    [UserSessionId] [nvarchar](50) NOT NULL,
    [CodeVerifier] [nvarchar](255) NOT NULL,
    [AuthorizationServer] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [dbo].[PkceCodeVerifier] ADD CONSTRAINT [UQ_OnePkceCodeVerifierPerUserSessionAndAuthorizationServer] UNIQUE NONCLUSTERED 
(
	[UserSessionId] ASC, [AuthorizationServer] ASC
)

ALTER TABLE [dbo].[PkceCodeVerifier] WITH CHECK ADD CONSTRAINT [FK_PkceCodeVerifier_UserSessionId] FOREIGN KEY([UserSessionId])
REFERENCES [dbo].[UserSession] ([Id])
");
        }
    }
}

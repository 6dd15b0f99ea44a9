/*
 * Creates the dbo.ConnectionAgentRegistration table in one statement, and leaves the export set
 * untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0706CreateConnectionAgentRegistrationTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Id is the clustered primary key. UQ_AgentIdValueUnique separately rejects a second
            // row with the same AgentIdValue, so inserting a duplicate fails. DataVersion is a SQL
            // Server timestamp (rowversion) column, which the server changes on every write to the
            // row.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[ConnectionAgentRegistration](
                    [Id] [nvarchar](50) NOT NULL,
                    [AgentIdValue] [nvarchar](200) NOT NULL,
                    [PublicKey] [nvarchar](max) NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    CONSTRAINT [PK_ConnectionAgentRegistration_Id] PRIMARY KEY CLUSTERED
                    (
                        [Id] ASC
                    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON),
                    CONSTRAINT [UQ_AgentIdValueUnique] UNIQUE
                    (
                        [AgentIdValue] ASC
                    )
                )
            ");
        }
    }
}

/*
 * Adds a ROWVERSION column named DataVersion to the User table, then indexes it. SQL Server fills
 * the column for existing rows and changes it on every update.
 */
using System.Data.Common;
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0322AddDataVersionToUser : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery($@"ALTER TABLE [dbo].[User] ADD [DataVersion] ROWVERSION NOT NULL");
            // The index has to come after the ALTER, because it refers to the column that ALTER
            // creates.
            commandExecutor.ExecuteNonQuery($@"CREATE NONCLUSTERED INDEX IX_User_DataVersion ON [dbo].[User] ([DataVersion])");
        }
    }
}

using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    // This sets the creation date/time of existing user accounts
    // to the default value datetimeoffset(7)"0" UTC
    public class Script0333AddUserCreatedColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // NOT NULL can be added to a table that already has rows only because the named
            // default fills every current row. New rows also get it unless the insert sets
            // Created.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[User] ADD
	[Created] datetimeoffset(7) NOT NULL CONSTRAINT DF_User_Created DEFAULT ''
");
        }
    }
}

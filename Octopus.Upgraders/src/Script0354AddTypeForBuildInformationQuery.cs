/*
 * Creates a SQL table type, PackageIdAndVersion, with a package id column and a version column.
 * The export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0354AddTypeForBuildInformationQuery : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // A user-defined table type can be passed as a table-valued parameter to send many rows in
        // one call.
        commandExecutor.ExecuteNonQuery("create type [dbo].[PackageIdAndVersion] as table ([PackageId] nvarchar(2000), [Version] nvarchar(350))");
    }
}

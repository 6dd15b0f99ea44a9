/*
 * Adds a rowversion DataVersion column and a required LastModified timestamp to dbo.VariableSet.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0541VariableSetEntity : UpgradeScript
{
    /// <summary>
    /// The '0001-01-01' default lets the NOT NULL LastModified column be added to a table that
    /// already has rows, by filling each existing row.
    /// </summary>
    private const string AddColumns = @"ALTER TABLE [dbo].[VariableSet] ADD
  [DataVersion] ROWVERSION NOT NULL,
  [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_VariableSet_LastModified DEFAULT '0001-01-01'";

    private const string DropDefaultConstraint =
        "ALTER TABLE [dbo].[VariableSet] DROP CONSTRAINT [DF_VariableSet_LastModified]";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(AddColumns);
        // Dropping the default afterwards means later inserts must supply LastModified themselves.
        commandExecutor.ExecuteNonQuery(DropDefaultConstraint);
    }
}

using System.Collections.Generic;
using System.Text;
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0320RepairMachineAndActionTemplateJsonBlobs : UpgradeScript
{
    //https://learn.microsoft.com/en-us/sql/relational-databases/json/modify-json-data-json-modify?view=sql-server-ver16
    //From the above document: Removes a key/value pair that is specified with a ‘property name’ or array element. NULL input is equivalent to passing an empty string.
    // as the original data structure has json blobs for generated machine data our json update statement and json_modify 
    //just removes attributes from the existing json without effecting the compatiability of the structure with any other queries.

    private static readonly string[] MachinePropertiesToRemove =
    [
        "Id",
        "Name",
        "IsDisabled",
        "MachinePolicyId",
        "DeploymentTargetType",
        "SpaceId",
        "OperatingSystem",
        "ShellName",
        "ShellVersion"
    ];

    private static readonly string[] ActionTemplatePropertiesToRemove =
    [
        "Id",
        "Name",
        "Version",
        "ActionType",
        "SpaceId"
    ];

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Machine and Worker share one property list, and ActionTemplate and ActionTemplateVersion
        // share another. Each table is updated in a separate statement.
        RepairMachineTables(commandExecutor);
        RepairActionTemplateTables(commandExecutor);
    }

    private void RepairActionTemplateTables(IDbCommandExecutor commandExecutor)
    {

        var sql = GenerateSql("ActionTemplate", ActionTemplatePropertiesToRemove);
        commandExecutor.ExecuteNonQuery(sql);

        var sql2 = GenerateSql("ActionTemplateVersion", ActionTemplatePropertiesToRemove);
        commandExecutor.ExecuteNonQuery(sql2);
    }

    private void RepairMachineTables(IDbCommandExecutor commandExecutor)
    {
        var sql = GenerateSql("Machine", MachinePropertiesToRemove);
        commandExecutor.ExecuteNonQuery(sql);

        var sql2 = GenerateSql("Worker", MachinePropertiesToRemove);
        commandExecutor.ExecuteNonQuery(sql2);
    }

    /// <summary>
    /// The statement is built by nesting one JSON_MODIFY per property around [JSON]. For two
    /// properties A and B this gives UPDATE [dbo].[T] SET [JSON] = JSON_MODIFY(JSON_MODIFY([JSON],
    /// '$.A', NULL), '$.B', NULL). Each NULL removes its key. Property and table names are inserted
    /// without quoting, so they must come from the fixed lists.
    /// </summary>
    private static string GenerateSql(string tableName, IReadOnlyCollection<string> propertyNames)
    {
        var sb = new StringBuilder("[JSON]");
        // Prepends exactly Count copies of the opening call. That number must match the closing ",
        // ..., NULL)" appended per property, or the SQL does not parse.
        sb.Insert(0, "JSON_MODIFY(", propertyNames.Count);
        sb.Insert(0, "UPDATE [dbo].[" + tableName + "] SET [JSON] = ");

        foreach (var propertyName in propertyNames)
        {
            sb.Append($", '$.{propertyName}', NULL)");
        }

        return sb.ToString();
    }
}

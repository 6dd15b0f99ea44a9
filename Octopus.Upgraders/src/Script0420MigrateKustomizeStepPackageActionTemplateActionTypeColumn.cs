/*
 * Rewrites the ActionType column from "kustomize" to the built-in Kustomize type in the
 * ActionTemplate and ActionTemplateVersion tables, the same value the JSON upgrader writes into
 * the action. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;
using System.Collections.Generic;
using System.Linq;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0420MigrateKustomizeStepPackageActionTemplateActionTypeColumn : UpgradeScript
{
    const string FromActionType = "kustomize";
    const string ToActionType = "Octopus.Kubernetes.Kustomize";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        UpgradeActionTypeColumn(commandExecutor, "ActionTemplate");
        UpgradeActionTypeColumn(commandExecutor, "ActionTemplateVersion");
    }

    /// <summary>
    /// ToList drains the stream of matching Ids before any UPDATE runs, then each row is updated by
    /// its own parameterised statement.
    /// </summary>
    void UpgradeActionTypeColumn(IDbCommandExecutor commandExecutor, string tableName)
    {
        commandExecutor
            .Stream(SelectSql(tableName), record => (string) record["Id"])
            .ToList()
            .ForEach(id => commandExecutor.ExecuteNonQuery(UpdateSql(tableName), new Dictionary<string, object> { { "id", id } }));
    }

    /// <summary>
    /// tableName is placed in the SQL text rather than passed as a parameter; UpgradeSql only
    /// passes the two fixed names.
    /// </summary>
    string SelectSql(string tableName)
    {
        return $"SELECT [Id] FROM [dbo].[{tableName}] WHERE [ActionType] = N'{FromActionType}'";
    }

    string UpdateSql(string tableName)
    {
        return $"UPDATE [dbo].[{tableName}] SET [ActionType] = N'{ToActionType}' WHERE [Id] = @id";
    }
}

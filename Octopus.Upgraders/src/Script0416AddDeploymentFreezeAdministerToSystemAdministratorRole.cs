/*
 * Grants DeploymentFreezeAdminister to the userroles-systemadministrator role by editing that
 * role's JSON in UserRole through the SimpleJsonColumnUpgraderScript hooks.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0416AddDeploymentFreezeAdministerToSystemAdministratorRole : SimpleJsonColumnUpgraderScript
{
    private const string Permission = "DeploymentFreezeAdminister";
    protected override string TableName => "UserRole";
    protected override string FilterTerm => "userroles-systemadministrator";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // The permission is appended only when it is absent, so a second run adds no duplicate.
        if (!json["GrantedSystemPermissions"].Values<string>().Contains(Permission))
            json["GrantedSystemPermissions"] = new JArray(json["GrantedSystemPermissions"].Values<string>()) { Permission };
    }

    /// <summary>
    /// Narrows the select to the single row whose Id equals FilterTerm.
    /// </summary>
    protected override string SelectSql(string tableName) => $"SELECT [Id], [JSON] FROM [dbo].[{tableName}] WHERE [Id] = '{FilterTerm}'";
}

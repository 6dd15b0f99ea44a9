using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Grants GitCredentialView to the four built-in project roles in a live database. Running it twice
/// adds nothing, since existing permissions are checked first.
/// </summary>
public class Script0330EnsureProjectRolesHaveGitCredentialViewPermission : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // no action needed because the default roles will already be added during Space Setup because this is running post restore.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        EnsureRoleHasPermissions(commandExecutor, "userroles-projectcontributor", "GitCredentialView", log);
        EnsureRoleHasPermissions(commandExecutor, "userroles-projectlead", "GitCredentialView", log);
        EnsureRoleHasPermissions(commandExecutor, "userroles-projectdeployer", "GitCredentialView", log);
        EnsureRoleHasPermissions(commandExecutor, "userroles-projectinitiator", "GitCredentialView", log);
    }

    private void EnsureRoleHasPermissions(IDbCommandExecutor commandExecutor, string roleId, string permission, IUpgradeLog log)
    {
        // Get the document for the specified role
        var result = commandExecutor.Stream("SELECT JSON FROM [dbo].[UserRole] where [Id] = @id",
                r => new
                {
                    Json = (string)r["JSON"]
                },
                new Dictionary<string, object?> { { "id", roleId } })
            .FirstOrDefault();

        // A missing role row is skipped silently rather than created.
        if (result is null)
        {
            // The Permissions were likely added during restore so there is no
            // reason to add them again.
            return;
        }

        // Add permission to the role if it doesn't already exist.
        var json = JObject.Parse(result.Json);
        // Assumes GrantedSpacePermissions is present. A role document without it would fail when
        // read here.
        var permissions = (JArray)json["GrantedSpacePermissions"]!;
        // The comparison is exact and case-sensitive, so a differently cased entry would still get
        // the permission added.
        if (permissions.Values<string>().Contains(permission))
        {
            return;
        }

        permissions.Add(permission);

        // Update the document with the new permission
        var updatedRoleJson = JsonConvert.SerializeObject(json, Formatting.None);
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[UserRole] SET [JSON] = @json WHERE [Id] = @id", new Dictionary<string, object?>
        {
            { "id", roleId },
            { "json", updatedRoleJson }
        });
    }
}

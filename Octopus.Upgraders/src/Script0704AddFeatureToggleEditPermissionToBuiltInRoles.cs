/*
 * Grants the FeatureToggleEdit permission to three built-in user roles with a single INSERT ...
 * SELECT.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0704AddFeatureToggleEditPermissionToBuiltInRoles : UpgradeScript
{
    /// <summary>
    /// The VALUES list names the roles. EXISTS skips any role missing from UserRole, and NOT EXISTS
    /// skips any role that already has the permission, so running this again inserts no duplicates.
    /// Example: if only projectlead exists and already has the permission, zero rows are inserted.
    /// </summary>
    private const string AddPermissionToRolesSql = @"INSERT INTO [dbo].[UserRoleSpacePermission] ([UserRoleId], [Permission])
SELECT [UserRoleId], 'FeatureToggleEdit'
FROM (VALUES ('userroles-projectcontributor'),
             ('userroles-projectlead'),
             ('userroles-projectdeployer')) AS roles([UserRoleId])
WHERE EXISTS (SELECT 1
              FROM [dbo].[UserRole]
              WHERE [Id] = roles.[UserRoleId])
  AND NOT EXISTS (SELECT 1
                  FROM [dbo].[UserRoleSpacePermission]
                  WHERE [UserRoleId] = roles.[UserRoleId]
                    AND [Permission] = 'FeatureToggleEdit')";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // no individual export set upgrades
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(AddPermissionToRolesSql);
    }
}

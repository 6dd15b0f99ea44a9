/*
 * Moves UserRole data out of its JSON column into typed columns and two child permission tables,
 * so export sets are left unchanged. UpgradeSql runs four SQL batches in a fixed order, and each
 * depends on the one before it. The first adds nullable columns and the child tables. The second
 * fills them from each row's JSON. The third makes CanBeDeleted and LastModified NOT NULL, and the
 * fourth drops the JSON column that the second batch read from.
 */
using System.Linq;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0429NormalizeUserRoleTable : UpgradeScript
{
    /// <summary>
    /// The new columns start out nullable because existing rows have no values until MigrateData
    /// runs. The composite primary key allows each permission name only once per role. ON DELETE
    /// CASCADE removes a role's permission rows when the role is deleted.
    /// </summary>
    const string UpdateSchema = @"PRINT 'Normalization - UserRole: Updating schema and adding child tables'

ALTER TABLE [dbo].[UserRole] ADD
    [Description] NVARCHAR(MAX) NULL,
    [CanBeDeleted] BIT NULL,
    [LastModified] DATETIMEOFFSET(7) NULL

CREATE TABLE [dbo].[UserRoleSpacePermission] (
    [UserRoleId] NVARCHAR(50) NOT NULL,
    [Permission] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_UserRoleSpacePermission] PRIMARY KEY ([UserRoleId], [Permission]),
    CONSTRAINT [FK_UserRoleSpacePermission_UserRoleId] FOREIGN KEY ([UserRoleId]) REFERENCES [dbo].[UserRole] ([Id]) ON DELETE CASCADE
)

CREATE TABLE [dbo].[UserRoleSystemPermission] (
    [UserRoleId] NVARCHAR(50) NOT NULL,
    [Permission] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_UserRoleSystemPermission] PRIMARY KEY ([UserRoleId], [Permission]),
    CONSTRAINT [FK_UserRoleSystemPermission_UserRoleId] FOREIGN KEY ([UserRoleId]) REFERENCES [dbo].[UserRole] ([Id]) ON DELETE CASCADE
)";

    /// <summary>
    /// A CanBeDeleted value in the JSON wins. Without one, the listed built-in role ids get 0 and
    /// any other id gets 1, so a custom role with no value becomes deletable and
    /// 'userroles-spacemanager' does not. A missing LastModified falls back to '0001-01-01' so the
    /// later NOT NULL step has a value. DISTINCT keeps a permission name repeated in the JSON array
    /// from breaking the composite primary key.
    /// </summary>
    const string MigrateData = @"PRINT 'Normalization - UserRole: Migrating data to new schema'

UPDATE ur SET
    [Description] = json.[Description],
    [CanBeDeleted] = COALESCE(json.[CanBeDeleted], CASE WHEN [Id] IN (
        'userroles-projectviewer',
        'userroles-projectcontributor',
        'userroles-projectlead',
        'userroles-projectdeployer',
        'userroles-projectinitiator',
        'userroles-runbookproducer',
        'userroles-runbookconsumer',
        'userroles-environmentviewer',
        'userroles-environmentmanager',
        'userroles-packagepublisher',
        'userroles-tenantmanager',
        'userroles-certificatemanager',
        'userroles-releasecreator',
        'userroles-deploymentcreator',
        'userroles-buildserver',
        'userroles-insightsreportmanager',
        'userroles-systemmanager',
        'userroles-systemadministrator',
        'userroles-spacemanager') THEN 0 ELSE 1 END),
    [LastModified] = COALESCE(json.[LastModified], '0001-01-01 00:00:00')
FROM [dbo].[UserRole] AS ur
CROSS APPLY OPENJSON(ur.[JSON]) WITH (
    [Description] NVARCHAR(MAX) '$.Description',
    [CanBeDeleted] BIT '$.CanBeDeleted',
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json

INSERT INTO [dbo].[UserRoleSpacePermission] ([UserRoleId], [Permission])
SELECT      DISTINCT [Id], permission.[Name]
FROM        [dbo].[UserRole]
CROSS APPLY OPENJSON([JSON], '$.GrantedSpacePermissions') WITH ([Name] NVARCHAR(50) '$') AS permission

INSERT INTO [dbo].[UserRoleSystemPermission] ([UserRoleId], [Permission])
SELECT      DISTINCT [Id], permission.[Name]
FROM        [dbo].[UserRole]
CROSS APPLY OPENJSON([JSON], '$.GrantedSystemPermissions') WITH ([Name] NVARCHAR(50) '$') AS permission";

    /// <summary>
    /// This must follow MigrateData, because the ALTER fails if any row still holds NULL in either
    /// column.
    /// </summary>
    const string RemoveNullableColumns = @"PRINT 'Normalization - UserRole: Removing nullability from columns'

ALTER TABLE [dbo].[UserRole] ALTER COLUMN [CanBeDeleted] BIT NOT NULL
ALTER TABLE [dbo].[UserRole] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL";

    /// <summary>
    /// The JSON column is dropped last because MigrateData reads it.
    /// </summary>
    const string DropJsonColumn = @"PRINT 'Normalization - UserRole: Dropping JSON column'

ALTER TABLE [dbo].[UserRole] DROP COLUMN [JSON]";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No exported set changes, all done in the SQL
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each step is its own batch because SQL Server compiles a whole batch at once, so
        // statements that use columns added earlier in the same batch would not compile.
        commandExecutor.ExecuteNonQuery(UpdateSchema);
        commandExecutor.ExecuteNonQuery(MigrateData);
        commandExecutor.ExecuteNonQuery(RemoveNullableColumns);
        commandExecutor.ExecuteNonQuery(DropJsonColumn);
    }
}

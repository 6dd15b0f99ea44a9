/*
 * Replaces the JSON column of ScopedUserRole with four child tables, one per scope list
 * (ProjectIds, ProjectGroupIds, EnvironmentIds, TenantIds), and adds a LastModified column. Two
 * validation batches run first and THROW when any scope property or value would not fit the new
 * tables, stopping the upgrade before any schema change. Each child table is then created, filled
 * with DISTINCT pairs read from the JSON and indexed, and the JSON column is dropped last, after
 * every read.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0427NormaliseScopedUserRoles : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // OPENJSON over the object yields one row per top-level key, and each CASE keeps the JSON
        // type only for its own key, leaving NULL otherwise. Because NULL NOT IN (4, 0) is not
        // true, rows for other keys never match; a role whose ProjectIds holds a string (type 1)
        // does match and the THROW stops the upgrade. An absent key produces no row and passes.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Validating top-level properties')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[ScopedUserRole]
    CROSS APPLY (
        SELECT
            (CASE WHEN [key] = N'ProjectIds' THEN ([type]) END) AS ProjectIdsType,
            (CASE WHEN [key] = N'ProjectGroupIds' THEN ([type]) END) AS ProjectGroupIdsType,
            (CASE WHEN [key] = N'EnvironmentIds' THEN ([type]) END) AS DeploymentEnvironmentIdsType,
            (CASE WHEN [key] = N'TenantIds' THEN ([type]) END) AS TenantIdsType
        FROM OPENJSON([JSON])) AS [JSON]
    WHERE ProjectIdsType NOT IN (4, 0) OR -- Type 4 is array, type 0 is null (nulls are treated as empty arrays by Nevermore so we need to preserve that)
        ProjectGroupIdsType NOT IN (4, 0) OR
        DeploymentEnvironmentIdsType NOT IN (4, 0) OR
        TenantIdsType NOT IN (4, 0))
BEGIN
    THROW 51000, 'Unable to migrate Scoped User Roles. One or more properties were an unexpected type.', 1;
END");

        // Checks every element of the four scope arrays, because each becomes a NOT NULL
        // nvarchar(50) key column below. A null or numeric element fails the null or type test,
        // and a 51-character string has DATALENGTH 102 and fails the length test.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Validating scope values')

IF EXISTS (
    SELECT [JSON].*
    FROM [dbo].[ScopedUserRole]
    CROSS APPLY (
        SELECT *
        FROM OPENJSON([JSON], '$.ProjectIds')
             UNION (SELECT * FROM OPENJSON([JSON], '$.ProjectGroupIds'))
             UNION (SELECT * FROM OPENJSON([JSON], '$.EnvironmentIds'))
             UNION (SELECT * FROM OPENJSON([JSON], '$.TenantIds'))
        ) AS [JSON]
    WHERE
        [JSON].[value] IS NULL OR
        [JSON].[type] <> 1 OR -- Type 1 is string
        DATALENGTH([JSON].[value]) > 100) -- Note: NVARCHAR(50) means 50 byte pairs, thus 100 bytes = 50 byte pairs
BEGIN
    THROW 51000, 'Unable to migrate Scoped User Roles. One or more scopes was null, was an unexpected type, or was too long.', 1;
END");

        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Adding LastModified column')

ALTER TABLE [dbo].[ScopedUserRole] ADD [LastModified] datetimeoffset(7);");

        // LastModified was added as nullable in the previous batch, which lets this UPDATE see it.
        // Every row gets the same fixed value first, so the switch to NOT NULL that follows finds
        // no NULLs.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Populating LastModified column')

UPDATE [dbo].[ScopedUserRole]
SET [LastModified] = '0001-01-01';

ALTER TABLE [dbo].[ScopedUserRole]
ALTER COLUMN [LastModified] datetimeoffset(7) not null;");

        // Each child table has a composite primary key of role id and scope id, and its rows are
        // deleted with their ScopedUserRole. DISTINCT collapses a repeated id, such as
        // ProjectGroupIds ["a", "a"], into one row so the insert does not violate that key.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleProjectGroup child table')

CREATE TABLE [dbo].[ScopedUserRoleProjectGroup] (
    [ScopedUserRoleId] nvarchar(50) not null,
    [ProjectGroupId]   nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleProjectGroup PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [ProjectGroupId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleProjectGroup
    CONSTRAINT FK_ScopedUserRoleProjectGroup_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleProjectGroup child table')

INSERT INTO [dbo].[ScopedUserRoleProjectGroup] ([ScopedUserRoleId], [ProjectGroupId])
SELECT DISTINCT [ScopedUserRole].[Id], [ProjectGroupIds].[ProjectGroupId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.ProjectGroupIds') WITH ([ProjectGroupId] nvarchar(50) '$') AS [ProjectGroupIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on ProjectGroupId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleProjectGroup_ProjectGroupId ON [dbo].[ScopedUserRoleProjectGroup] ([ProjectGroupId]);");

        // Same create, fill and index order as the project group table; a role with an empty or
        // absent ProjectIds adds no rows through CROSS APPLY.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleProject child table')

CREATE TABLE [dbo].[ScopedUserRoleProject] (
    [ScopedUserRoleId] nvarchar(50) not null,
    [ProjectId]        nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleProject PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [ProjectId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleProject
    CONSTRAINT FK_ScopedUserRoleProject_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleProject child table')

INSERT INTO [dbo].[ScopedUserRoleProject] ([ScopedUserRoleId], [ProjectId])
SELECT DISTINCT [ScopedUserRole].[Id], [ProjectIds].[ProjectId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.ProjectIds') WITH ([ProjectId] nvarchar(50) '$') AS [ProjectIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on ProjectId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleProject_ProjectId ON [dbo].[ScopedUserRoleProject] ([ProjectId]);");

        // Reads the JSON key EnvironmentIds, while the table and column use the
        // DeploymentEnvironment name.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleDeploymentEnvironment child table')

CREATE TABLE [dbo].[ScopedUserRoleDeploymentEnvironment] (
    [ScopedUserRoleId]        nvarchar(50) not null,
    [DeploymentEnvironmentId] nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleDeploymentEnvironment PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [DeploymentEnvironmentId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleEnvironment
    CONSTRAINT FK_ScopedUserRoleDeploymentEnvironment_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleDeploymentEnvironment child table')

INSERT INTO [dbo].[ScopedUserRoleDeploymentEnvironment] ([ScopedUserRoleId], [DeploymentEnvironmentId])
SELECT DISTINCT [ScopedUserRole].[Id], [DeploymentEnvironmentIds].[DeploymentEnvironmentId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.EnvironmentIds') WITH ([DeploymentEnvironmentId] nvarchar(50) '$') AS [DeploymentEnvironmentIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on DeploymentEnvironmentId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleDeploymentEnvironment_DeploymentEnvironmentId ON [dbo].[ScopedUserRoleDeploymentEnvironment] ([DeploymentEnvironmentId]);");

        // Tenant scopes follow the same order, and the index here covers TenantId.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Creating ScopedUserRoleTenant child table')

CREATE TABLE [dbo].[ScopedUserRoleTenant] (
    [ScopedUserRoleId] nvarchar(50) not null,
    [TenantId]         nvarchar(50) not null,
    CONSTRAINT PK_ScopedUserRoleTenant PRIMARY KEY CLUSTERED ([ScopedUserRoleId], [TenantId]),

    -- This means deleting the scoped user role deletes the ScopedUserRoleTenant
    CONSTRAINT FK_ScopedUserRoleTenant_ScopedUserRoleId FOREIGN KEY ([ScopedUserRoleId]) REFERENCES [dbo].[ScopedUserRole] ([Id]) ON DELETE CASCADE
);

PRINT(N'Normalization - ScopedUserRole: Populating ScopedUserRoleTenant child table')

INSERT INTO [dbo].[ScopedUserRoleTenant] ([ScopedUserRoleId], [TenantId])
SELECT DISTINCT [ScopedUserRole].[Id], [TenantIds].[TenantId] FROM [dbo].[ScopedUserRole]
CROSS APPLY OPENJSON([JSON], '$.TenantIds') WITH ([TenantId] nvarchar(50) '$') AS [TenantIds];

-- Because the primary key specifies ScopedUserRoleId first, we can treat that column as though it has an index
-- Create a separate index on DeploymentEnvironmentId so that we can query with it separately
CREATE INDEX IX_ScopedUserRoleTenant_TenantId ON [dbo].[ScopedUserRoleTenant] ([TenantId]);");

        // Dropped only after all four child tables are filled, since each INSERT above reads this
        // column.
        commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - ScopedUserRole: Dropping the JSON column')

ALTER TABLE [dbo].[ScopedUserRole] DROP COLUMN [JSON];");
    }
}

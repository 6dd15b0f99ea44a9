/*
 * Creates the SQL views and function that turn each user's role scopes and each event's related
 * project, environment and tenant into rows of the same shape for permission filtering. Four
 * per-dimension views list a role's environments, project groups, projects and tenants;
 * ExpandedScopedUserRole crosses them, and UserPermissionScopes joins that with team memberships
 * and role permissions. SubstituteAndPermutate turns one scope triple into eight rows with a
 * placeholder token, so user and event rows can match by equality even where a side is unscoped or
 * a scope does not apply. Export sets are unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript(4,8)]
    public class Script0487AddEventPermissionQueryObjects : UpgradeScript
    {
        /// <summary>
        /// One row per role and environment; a role with no environment rows gets one
        /// '&lt;PERMISSION_UNSCOPED&gt;' row, so every role has at least one row. A NULL SpaceId
        /// becomes '&lt;SYSTEM&gt;' so later joins can compare it by equality.
        /// </summary>
        private const string CreateScopedUserRolesEnvironments = @"CREATE VIEW [dbo].[ScopedUserRoles_Environments]
AS
-- scoped by environment
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], e.[DeploymentEnvironmentId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleDeploymentEnvironment] AS e ON sur.[Id] = e.[ScopedUserRoleId]

UNION

-- unscoped environments
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleDeploymentEnvironment]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )";

        /// <summary>
        /// Same shape over ScopedUserRoleProjectGroup: each role gets its group ids or one
        /// '&lt;PERMISSION_UNSCOPED&gt;' row.
        /// </summary>
        private const string CreateScopedUserRolesProjectGroups = @"CREATE VIEW [dbo].[ScopedUserRoles_ProjectGroups]
AS
-- scoped by environment
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], pg.[ProjectGroupId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleProjectGroup] AS pg ON sur.[Id] = pg.[ScopedUserRoleId]

UNION ALL

-- unscoped environments
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleProjectGroup]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )";

        /// <summary>
        /// Combines direct project scopes with every project in each scoped project group, and
        /// UNION removes a project reached both ways; the unscoped row depends only on
        /// ScopedUserRoleProject.
        /// </summary>
        private const string CreateScopedUserRolesProjects = @"CREATE VIEW [dbo].[ScopedUserRoles_Projects]
AS
-- scoped by project
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], p.[ProjectId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleProject] AS p ON sur.[Id] = p.[ScopedUserRoleId]

UNION

-- expand project groups
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), p.[Id]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleProjectGroup] AS pg ON sur.[Id] = pg.[ScopedUserRoleId]
INNER JOIN  [dbo].[Project] AS p ON pg.[ProjectGroupId] = p.[ProjectGroupId]

UNION ALL

-- unscoped projects
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleProject]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )";

        /// <summary>
        /// Same shape for tenants: each role gets its tenant ids or one
        /// '&lt;PERMISSION_UNSCOPED&gt;' row.
        /// </summary>
        private const string CreateScopedUserRolesTenants = @"CREATE VIEW [dbo].[ScopedUserRoles_Tenants]
AS
-- scoped by environment
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>') AS [SpaceId], t.[TenantId]
FROM        [dbo].[ScopedUserRole] AS sur
INNER JOIN  [dbo].[ScopedUserRoleTenant] AS t ON sur.[Id] = t.[ScopedUserRoleId]

UNION ALL

-- unscoped tenants
SELECT      sur.[Id], sur.[TeamId], sur.[UserRoleId], ISNULL(sur.[SpaceId], '<SYSTEM>'), '<PERMISSION_UNSCOPED>'
FROM        [dbo].[ScopedUserRole] AS sur
WHERE       NOT EXISTS (
                SELECT  1
                FROM    [dbo].[ScopedUserRoleTenant]
                WHERE   [ScopedUserRoleId] = sur.[Id]
            )";
        
        /// <summary>
        /// Joins the four views on role Id, team, user role and space, giving every combination of
        /// a role's values; since each view has at least one row per role, no role drops out. For
        /// example, 2 projects, 3 environments and no tenant or group scope give 2 × 3 × 1 × 1 = 6
        /// rows.
        /// </summary>
        private const string CreateExpandedScopedUserRole = """
CREATE VIEW [dbo].[ExpandedScopedUserRole]
AS
SELECT      p.[Id], p.[TeamId], p.[UserRoleId], p.[SpaceId], p.[ProjectId], e.[DeploymentEnvironmentId], t.[TenantId], pg.[ProjectGroupId]
FROM        [dbo].[ScopedUserRoles_Projects] AS p
INNER JOIN  [dbo].[ScopedUserRoles_Environments] AS e ON p.[Id] = e.[Id] AND p.[TeamId] = e.[TeamId] AND p.[UserRoleId] = e.[UserRoleId] AND p.[SpaceId] = e.[SpaceId]
INNER JOIN  [dbo].[ScopedUserRoles_Tenants] AS t ON p.[Id] = t.[Id] AND p.[TeamId] = t.[TeamId] AND p.[UserRoleId] = t.[UserRoleId] AND p.[SpaceId] = t.[SpaceId]
INNER JOIN  [dbo].[ScopedUserRoles_ProjectGroups] AS pg ON p.[Id] = pg.[Id] AND p.[TeamId] = pg.[TeamId] AND p.[UserRoleId] = pg.[UserRoleId] AND p.[SpaceId] = pg.[SpaceId]                        
""";
        
        /// <summary>
        /// Inline table-valued function over a VALUES list, usable with CROSS APPLY per row; e.g.
        /// (P, E, T, '*') yields rows from (*, *, *) up to (P, E, T).
        /// </summary>
        private const string CreateSubstituteAndPermutate = """
-- ==================================================
-- Returns a row for each permutation of @ProjectId,
-- @EnvironmentId, and @TenantId (maintaining order),
-- with @Token substituted for zero or more values.
-- Always returns eight rows:
--
-- 1: ProjectId, EnvironmentId, TenantId
-- 2: ProjectId, EnvironmentId, Token
-- 3: ProjectId, Token, TenantId
-- 4: ProjectId, Token, Token
-- 5: Token, EnvironmentId, TenantId
-- 6: Token, EnvironmentId, Token
-- 7: Token, Token, TenantId
-- 8: Token, Token, Token
-- ================================================== 
CREATE FUNCTION [dbo].[SubstituteAndPermutate]
(
    @ProjectId nvarchar(4000),
    @EnvironmentId nvarchar(4000),
    @TenantId nvarchar(4000),
    @Token nvarchar(4000)
)
RETURNS TABLE 
AS
RETURN 
(
    SELECT    [ProjectId], [EnvironmentId], [TenantId]
    FROM      (VALUES
        (@Token, @Token, @Token),
        (@Token, @Token, @TenantId),
        (@Token, @EnvironmentId, @Token),
        (@Token, @EnvironmentId, @TenantId),
        (@ProjectId, @Token, @Token),
        (@ProjectId, @Token, @TenantId),
        (@ProjectId, @EnvironmentId, @Token),
        (@ProjectId, @EnvironmentId, @TenantId)
    ) AS x ([ProjectId], [EnvironmentId], [TenantId])
)
""";
        
        /// <summary>
        /// Direct team members plus users reached through a team's external security group and
        /// their external provider link; UNION lists a user once per team even when both paths
        /// apply.
        /// </summary>
        private const string CreateAllTeamMemberships = """
CREATE VIEW [dbo].[AllTeamMemberships]
AS
SELECT  t.[TeamId], t.[UserId]
FROM    [dbo].[TeamMember] AS t

UNION

SELECT      t.[TeamId], p.[UserId]
FROM        [dbo].[TeamExternalSecurityGroup] AS t
INNER JOIN  [dbo].[UserExternalProviderSecurityGroup] AS sg ON t.[GroupId] = sg.[GroupId]
INNER JOIN  [dbo].[UserExternalProvider] AS p ON sg.[UserExternalProviderId] = p.[Id]
""";
        
        /// <summary>
        /// Space and system permissions are both included, and substituting
        /// '&lt;SCOPE_NOT_APPLICABLE&gt;' lets a user row match an event lacking a project,
        /// environment or tenant; a role with 3 permissions and one scope combination yields 3 × 8
        /// = 24 rows per member.
        /// </summary>
        private const string CreateUserPermissionScopes = """
CREATE VIEW [dbo].[UserPermissionScopes]
AS
SELECT      tm.[UserId], perms.[Permission], sur.[SpaceId], x.[ProjectId], x.[EnvironmentId], x.[TenantId], sur.[ProjectGroupId]
FROM        [dbo].[AllTeamMemberships] AS tm
INNER JOIN  [dbo].[ExpandedScopedUserRole] AS sur ON tm.[TeamId] = sur.[TeamId]
INNER JOIN  (
                SELECT [UserRoleId], [Permission] FROM [dbo].[UserRoleSpacePermission]
                UNION ALL
                SELECT [UserRoleId], [Permission] FROM [dbo].[UserRoleSystemPermission]
            ) AS perms ON sur.[UserRoleId] = perms.[UserRoleId]
-- Create scope permutations to match entities without a project/environment/tenant
CROSS APPLY [dbo].[SubstituteAndPermutate](sur.[ProjectId], sur.[DeploymentEnvironmentId], sur.[TenantId], '<SCOPE_NOT_APPLICABLE>') AS x
""";
        
        
        /// <summary>
        /// Missing related documents become '&lt;SCOPE_NOT_APPLICABLE&gt;', and the substituted
        /// token '&lt;PERMISSION_UNSCOPED&gt;' equals the role views' unscoped value, so an
        /// environment-unscoped role matches events in any environment; several related documents
        /// of one prefix multiply the rows.
        /// </summary>
        private const string CreateEventScopePermutations = """
CREATE VIEW [dbo].[EventScopePermutations]
AS
SELECT      e.[Id], ISNULL(e.[SpaceId], '<SYSTEM>') AS [SpaceId], x.[ProjectId], x.[EnvironmentId], x.[TenantId]
FROM        [dbo].[Event] AS e
LEFT JOIN   [dbo].[EventRelatedDocument] AS erdp ON e.[Id] = erdp.[EventId] AND erdp.[RelatedDocumentIdPrefix] = 'Projects'
LEFT JOIN   [dbo].[EventRelatedDocument] AS erde ON e.[Id] = erde.[EventId] AND erde.[RelatedDocumentIdPrefix] = 'Environments'
LEFT JOIN   [dbo].[EventRelatedDocument] AS erdt ON e.[Id] = erdt.[EventId] AND erdt.[RelatedDocumentIdPrefix] = 'Tenants'
CROSS APPLY [dbo].[SubstituteAndPermutate](ISNULL(erdp.[RelatedDocumentId], '<SCOPE_NOT_APPLICABLE>'), ISNULL(erde.[RelatedDocumentId], '<SCOPE_NOT_APPLICABLE>'), ISNULL(erdt.[RelatedDocumentId], '<SCOPE_NOT_APPLICABLE>'), '<PERMISSION_UNSCOPED>') AS x
""";
        
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each CREATE runs as its own command since it must be alone in its batch; the
            // per-dimension views precede ExpandedScopedUserRole, and the function and
            // AllTeamMemberships precede the views that use them.
            commandExecutor.ExecuteNonQuery(CreateScopedUserRolesEnvironments);
            commandExecutor.ExecuteNonQuery(CreateScopedUserRolesProjectGroups);
            commandExecutor.ExecuteNonQuery(CreateScopedUserRolesProjects);
            commandExecutor.ExecuteNonQuery(CreateScopedUserRolesTenants);
            commandExecutor.ExecuteNonQuery(CreateExpandedScopedUserRole);
            commandExecutor.ExecuteNonQuery(CreateSubstituteAndPermutate);
            commandExecutor.ExecuteNonQuery(CreateAllTeamMemberships);
            commandExecutor.ExecuteNonQuery(CreateUserPermissionScopes);
            commandExecutor.ExecuteNonQuery(CreateEventScopePermutations);
        }
    }
}

/*
 * Moves Git credentials out of JSON documents into typed columns through a fixed order of SQL
 * batches. It first makes sure the Space schema exists. It then creates Space.GitCredential and
 * adds nullable columns to PlatformHub.GitCredential. Next it copies the rows that have a space
 * from dbo.GitCredential and backfills the PlatformHub rows from their Json column. Finally it
 * redefines the IdsInUse view over the new tables. Each batch depends on objects made by the batch
 * before it, so the calls cannot be reordered.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0580CreateSpaceGitCredentialTable : UpgradeScript
    {
        /// <summary>
        /// Left empty: this upgrade changes only database tables and the view, and export sets pass
        /// through as they are.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Runs four SQL batches through the same executor. They are separate calls because CREATE
        /// SCHEMA and ALTER VIEW must each start their own batch in SQL Server. Also, the data
        /// batch refers to columns that an earlier batch adds to an existing table, which SQL
        /// Server only accepts once that earlier batch has run.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // CREATE SCHEMA is wrapped in EXEC so it runs as its own batch inside the IF, and the
            // SCHEMA_ID check turns this into a no-op when the schema already exists.
            commandExecutor.ExecuteNonQuery(@"IF SCHEMA_ID(N'Space') IS NULL EXEC(N'CREATE SCHEMA Space');");

            // Creates the new table with a nonclustered primary key on Id and a clustered index on
            // (SpaceId, Id), so rows are stored grouped by space. UNIQUE (SpaceId, Name) stops two
            // credentials in one space from sharing a name, and the copy below fails if the source
            // holds such duplicates. DataVersion is a timestamp (rowversion) column that SQL
            // Server fills on every write, which is why no insert names it. The PlatformHub
            // columns are added as NULL because existing rows have no values until the backfill;
            // they become NOT NULL afterwards.
            commandExecutor.ExecuteNonQuery(@"-- Crate new Space table and add columns to the Platform Hub one

CREATE TABLE Space.GitCredential (
    Id                     nvarchar(50) NOT NULL,
    SpaceId                nvarchar(50) NOT NULL,
    Name                   nvarchar(200) NOT NULL,
    Description            nvarchar(max) NULL,
    Details                nvarchar(max) NOT NULL,
    RepositoryRestrictions nvarchar(max) NOT NULL,
    LastModified           datetimeoffset(7) NOT NULL,
    DataVersion            timestamp NOT NULL,
    CONSTRAINT PK_SpaceGitCredential_Id PRIMARY KEY NONCLUSTERED (Id),
    CONSTRAINT UQ_SpaceGitCredentialUniqueNamePerSpace UNIQUE NONCLUSTERED (SpaceId, Name)
)

CREATE CLUSTERED INDEX IX_SpaceGitCredential_Space_Id ON Space.GitCredential (SpaceId, Id)
CREATE NONCLUSTERED INDEX IX_SpaceGitCredential_Space_DataVersion ON Space.GitCredential (SpaceId, DataVersion)

ALTER TABLE PlatformHub.GitCredential ADD Description nvarchar(max) NULL
ALTER TABLE PlatformHub.GitCredential ADD Details nvarchar(max) NULL
ALTER TABLE PlatformHub.GitCredential ADD RepositoryRestrictions nvarchar(max) NULL
ALTER TABLE PlatformHub.GitCredential ADD LastModified datetimeoffset(7) NULL
");

            // Copies only rows whose SpaceId is set; rows with a NULL SpaceId are not copied and
            // disappear with the DROP. Description uses JSON_VALUE because it is a scalar. Details
            // and RepositoryRestrictions are objects or arrays, which JSON_VALUE would return as
            // NULL, so JSON_QUERY keeps their JSON text. LastModified gets 0001-01-01, the
            // earliest datetimeoffset, to satisfy NOT NULL. The closing ALTER COLUMN ... NOT NULL
            // statements fail if any PlatformHub row's Json lacked Details or
            // RepositoryRestrictions, because the UPDATE would have left those NULL.
            commandExecutor.ExecuteNonQuery(@"-- Migrate data to the new table and new columns

INSERT INTO Space.GitCredential (Id, SpaceId, Name, Description, Details, RepositoryRestrictions, LastModified)
SELECT 
    Id, 
    SpaceId,
    Name,
    JSON_VALUE(Json, '$.Description'),
    JSON_QUERY(Json, '$.Details'),
    JSON_QUERY(Json, '$.RepositoryRestrictions'),
    '0001-01-01'
FROM dbo.GitCredential
WHERE SpaceId IS NOT NULL

DROP TABLE dbo.GitCredential

UPDATE PlatformHub.GitCredential 
SET 
    Description = JSON_VALUE(Json, '$.Description'),
    Details = JSON_QUERY(Json, '$.Details'),
    RepositoryRestrictions = JSON_QUERY(Json, '$.RepositoryRestrictions'),
    LastModified = '0001-01-01'

ALTER TABLE PlatformHub.GitCredential DROP COLUMN Json
ALTER TABLE PlatformHub.GitCredential ALTER COLUMN Details nvarchar(max) NOT NULL
ALTER TABLE PlatformHub.GitCredential ALTER COLUMN RepositoryRestrictions nvarchar(max) NOT NULL
ALTER TABLE PlatformHub.GitCredential ALTER COLUMN LastModified datetimeoffset(7) NOT NULL
");

// Redefines IdsInUse as a UNION ALL of (Id, SpaceId, Type, Name) across the entity tables. It now
// reads GitCredential from both Space.GitCredential and PlatformHub.GitCredential, forcing SpaceId
// to NULL for the PlatformHub rows. It runs last because the view must bind to tables that exist
// and ALTER VIEW needs a batch to itself. NOLOCK reads without taking shared locks, so the view
// can return uncommitted rows.
commandExecutor.ExecuteNonQuery(@"alter view [dbo].IdsInUse as
    SELECT [Id], [SpaceId], 'Account' AS [Type], [Name] FROM dbo.[Account] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ActionTemplate' AS [Type], [Name] FROM dbo.[ActionTemplate] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ActionTemplateVersion' AS [Type], [Name] FROM dbo.[ActionTemplateVersion] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'ApiKey' AS [Type], [ApiKeyHashed] AS [Name] FROM dbo.[ApiKey] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Certificate' AS [Type], [Name] FROM dbo.[Certificate] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Channel' AS [Type], [Name] FROM dbo.[Channel] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'CommunityActionTemplate' AS [Type], [Name] FROM dbo.[CommunityActionTemplate] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'ActivityLogStorageConfiguration, ArtifactStorageConfiguration, AuthenticationConfiguration, BuiltInRepositoryConfiguration, CertificateConfiguration, FeaturesConfiguration, LetsEncryptConfiguration, License, MaintenanceConfiguration, PerformanceConfiguration, ScheduleConfiguration, ServerConfiguration, SmtpConfiguration, UpgradeAvailability, UpgradeConfiguration, WebPortalConfiguration, WebPortalConfigurationForMigration' AS [Type], '' AS [Name] FROM dbo.[Configuration] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DashboardConfiguration' AS [Type], '' AS [Name] FROM dbo.[DashboardConfiguration] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentEnvironment' AS [Type], [Name] FROM dbo.[DeploymentEnvironment] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentProcess' AS [Type], '' AS [Name] FROM dbo.[DeploymentProcess] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Feed' AS [Type], [Name] FROM dbo.[Feed] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Interruption' AS [Type], '' AS [Name] FROM dbo.[Interruption] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'Invitation' AS [Type], '' AS [Name] FROM dbo.[Invitation] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'LibraryVariableSet' AS [Type], [Name] FROM dbo.[LibraryVariableSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Lifecycle' AS [Type], [Name] FROM dbo.[Lifecycle] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'DeploymentTarget' AS [Type], [Name] FROM dbo.[Machine] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'MachinePolicy' AS [Type], [Name] FROM dbo.[MachinePolicy] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'IndexedPackage' AS [Type], '' AS [Name] FROM dbo.[NuGetPackage] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'OctopusServerNode' AS [Type], [Name] FROM dbo.[OctopusServerNode] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Runbook' AS [Type], [Name] FROM dbo.[Runbook] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookProcess' AS [Type], '' AS [Name] FROM dbo.[RunbookProcess] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookSnapshot' AS [Type], [Name] FROM dbo.[RunbookSnapshot] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'RunbookRun' AS [Type], [Name] FROM dbo.[RunbookRun] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'GitCredential' AS [Type], [Name] FROM [Space].[GitCredential] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'GitCredential' AS [Type], [Name] FROM [PlatformHub].[GitCredential] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Project' AS [Type], [Name] FROM dbo.[Project] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ProjectGroup' AS [Type], [Name] FROM dbo.[ProjectGroup] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ProjectTrigger' AS [Type], [Name] FROM dbo.[ProjectTrigger] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Proxy' AS [Type], [Name] FROM dbo.[Proxy] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Release' AS [Type], '' AS [Name] FROM dbo.[Release] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'ServerTask' AS [Type], [Name] FROM dbo.[ServerTask] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Subscription' AS [Type], [Name] FROM dbo.[Subscription] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'TagSet' AS [Type], [Name] FROM dbo.[TagSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Team' AS [Type], [Name] FROM dbo.[Team] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Tenant' AS [Type], [Name] FROM dbo.[Tenant] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'User, UserWithExternalId' AS [Type], [Username] AS [Name] FROM dbo.[User] WITH (NOLOCK)
UNION ALL
SELECT [Id], null as [SpaceId], 'UserRole' AS [Type], [Name] FROM dbo.[UserRole] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'VariableSet' AS [Type], '' AS [Name] FROM dbo.[VariableSet] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'Worker' AS [Type], [Name] FROM dbo.[Worker] WITH (NOLOCK)
UNION ALL
SELECT [Id], [SpaceId], 'WorkerPool' AS [Type], [Name] FROM dbo.[WorkerPool] WITH (NOLOCK)");
        }
    }
}

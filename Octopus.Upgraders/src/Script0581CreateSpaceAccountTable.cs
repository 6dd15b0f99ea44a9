/*
 * Moves accounts from dbo.Account, where part of each record lives in a Json column, into a new
 * Space.Account table with every field as its own column. It does the same for PlatformHub.Account
 * in place. The SQL runs in four batches: create the Space schema if absent; create the new table
 * and add nullable PlatformHub columns; copy and backfill the data, then drop the old storage;
 * finally repoint the IdsInUse view at Space.Account. Each batch needs objects made by the one
 * before, so the order is fixed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0581CreateSpaceAccountTable : UpgradeScript
    {
        /// <summary>
        /// Empty: this upgrade touches only database tables and the view, so export sets pass
        /// through unchanged.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The batches are separate calls because CREATE SCHEMA and ALTER VIEW must each begin a
        /// batch. Also, the UPDATE of PlatformHub.Account refers to columns that an earlier batch
        /// adds, which SQL Server accepts only once that batch has run.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // EXEC puts CREATE SCHEMA in its own batch, and the SCHEMA_ID check makes this do
            // nothing when the Space schema already exists.
            commandExecutor.ExecuteNonQuery(@"IF SCHEMA_ID(N'Space') IS NULL EXEC(N'CREATE SCHEMA Space');");

            // Id and Slug are nvarchar(210), wider than SpaceId's 50. Names and slugs must each be
            // unique within a space, so the copy below fails if dbo.Account holds duplicates
            // inside one space. Rows are clustered by (SpaceId, Id) while the primary key on Id
            // stays nonclustered. A second index covers (SpaceId, DataVersion), and DataVersion is
            // filled by SQL Server on each write. The PlatformHub columns start as NULL because
            // existing rows have no values until the backfill.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE Space.Account (
    Id                             nvarchar(210) NOT NULL,
    SpaceId                        nvarchar(50) NOT NULL,
    Name                           nvarchar(200) NOT NULL,
    Description                    nvarchar(max) NULL,
    Slug                           nvarchar(210) NOT NULL,
    Details                        nvarchar(max) NOT NULL,
    AccountType                    nvarchar(50) NOT NULL,
    TenantedDeploymentParticipation nvarchar(30) NOT NULL,
    EnvironmentIds                 nvarchar(max) NOT NULL,
    TenantIds                      nvarchar(max) NOT NULL,
    TenantTags                     nvarchar(max) NOT NULL,
    LastModified                   datetimeoffset(7) NOT NULL,
    DataVersion                    timestamp NOT NULL,
    CONSTRAINT PK_SpaceAccount_Id PRIMARY KEY NONCLUSTERED (Id),
    CONSTRAINT UQ_AccountUniqueNamePerSpace UNIQUE NONCLUSTERED (SpaceId, Name),
    CONSTRAINT UQ_AccountSlugUnique UNIQUE NONCLUSTERED (SpaceId, Slug)
)

CREATE CLUSTERED INDEX IX_SpaceAccount_Space_Id ON Space.Account (SpaceId, Id)
CREATE NONCLUSTERED INDEX IX_SpaceAccount_Space_DataVersion ON Space.Account (SpaceId, DataVersion)

-- Add new columns to PlatformHub.Account
ALTER TABLE PlatformHub.Account ADD Description nvarchar(max) NULL
ALTER TABLE PlatformHub.Account ADD Details nvarchar(max) NULL
ALTER TABLE PlatformHub.Account ADD LastModified datetimeoffset(7) NULL
");


            // Copies every dbo.Account row with no SpaceId filter, so a NULL SpaceId would fail
            // the NOT NULL column and with it the whole INSERT. LastModified keeps its old value
            // here, while PlatformHub rows get 0001-01-01. TenantedDeploymentParticipation comes
            // from the Json when present. Otherwise it is Tenanted if TenantIds or TenantTags
            // split into at least one row, and Untenanted when both give none. For example, a row
            // without the property whose TenantIds holds one reference becomes Tenanted. The later
            // ALTER to NOT NULL fails if any PlatformHub Json lacked Details.
            commandExecutor.ExecuteNonQuery(@"-- Migrate data to the new table with denormalized columns 


INSERT INTO Space.Account (Id, SpaceId, Name, Description, Slug, Details, AccountType, TenantedDeploymentParticipation, EnvironmentIds, TenantIds, TenantTags, LastModified)
SELECT 
    Id, 
    SpaceId,
    Name,
    JSON_VALUE(Json, '$.Description'),
    Slug,
    JSON_QUERY(Json, '$.Details'),
    AccountType,
    -- TenantedDeploymentParticipation could be null if the record was never updated since that property was added
    -- The C# entity used to calculate a value for TenantedDeploymentParticipation if it was null
    -- However it's better to just set the value in the database as a one-off
    CASE 
        WHEN JSON_VALUE(Json, '$.TenantedDeploymentParticipation') IS NOT NULL 
        THEN JSON_VALUE(Json, '$.TenantedDeploymentParticipation')
        WHEN 
            (SELECT Count(*) FROM [dbo].[fnSplitReferenceCollectionAsTable](TenantIds)) > 0
			OR (SELECT Count(*) FROM [dbo].[fnSplitReferenceCollectionAsTable](TenantTags)) > 0
        THEN N'Tenanted' -- TenantedDeploymentMode.Tenanted
        ELSE N'Untenanted' -- TenantedDeploymentMode.Untenanted
    END,
    EnvironmentIds,
    TenantIds,
    TenantTags,
    LastModified
FROM dbo.Account

DROP TABLE dbo.Account

-- Update PlatformHub.Account to remove Json column
UPDATE PlatformHub.Account 
SET 
    Description = JSON_VALUE(Json, '$.Description'),
    Details = JSON_QUERY(Json, '$.Details'),
    LastModified = '0001-01-01'

ALTER TABLE PlatformHub.Account DROP COLUMN Json
ALTER TABLE PlatformHub.Account ALTER COLUMN Details nvarchar(max) NOT NULL
ALTER TABLE PlatformHub.Account ALTER COLUMN LastModified datetimeoffset(7) NOT NULL");

            // Uses the same UNION ALL of (Id, SpaceId, Type, Name), but the Account branch now
            // reads Space.Account, because dbo.Account was dropped in the previous batch. ALTER
            // VIEW needs a batch of its own, and it must come after the table is created so the
            // view can bind to it.
            commandExecutor.ExecuteNonQuery(@"alter view [dbo].IdsInUse as
    SELECT [Id], [SpaceId], 'Account' AS [Type], [Name] FROM [Space].[Account] WITH (NOLOCK)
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

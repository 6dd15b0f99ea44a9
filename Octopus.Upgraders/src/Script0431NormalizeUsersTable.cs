/*
 * Moves User data out of its JSON column into typed columns and four new tables: identities, their
 * claims, external providers and their security groups. UpgradeSql runs six batches in order. The
 * first creates the columns and tables without keys. The second fills the user columns and makes
 * them NOT NULL. The third copies identities and claims, and the fourth copies providers and
 * groups. The fifth adds primary and foreign keys, and the sixth drops JSON, which every earlier
 * data batch reads. Export sets are unchanged.
 */
using System;
using System.Data.Common;
using DbUp.Engine;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0431NormalizeUsersTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The child tables get no primary or foreign keys here; those are added after loading.
        // UQ_UserExternalProvider_Provider allows one provider row per user per provider name.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalization - User: Creating Normalised User Tables'

ALTER TABLE [dbo].[User] 
ADD [AccessTokensNotBefore] [datetimeoffset](7) NULL, -- set to not null after data is migrated
    [RefreshTokensNotBefore] [datetimeoffset](7) NULL, -- set to not null after data is migrated
    [LastModified]          [datetimeoffset](7) NULL, -- set to not null after data is migrated
    [PasswordHashed]        [nvarchar](200) NULL

CREATE TABLE [dbo].[UserIdentity] (
    [Id]       [bigint] IDENTITY(1,1) NOT NULL,
    [UserId]    [nvarchar](50) NOT NULL,
    [Provider]  [nvarchar](50) NOT NULL
);
CREATE TABLE [dbo].[UserIdentityClaim] (
    [Id]               [bigint] IDENTITY(1,1) NOT NULL,
    [UserIdentityId]   [bigint] NOT NULL,
    [Key]      [nvarchar](200) NOT NULL,
    [Value]    [nvarchar](max) NULL,
    [IsIdentifyingClaim] [bit] NOT NULL,
    [IsServerSideOnly]   [bit] NOT NULL
);
CREATE TABLE [dbo].[UserExternalProvider] (
    [Id]            [bigint] IDENTITY(1,1) NOT NULL,
    [UserId]        [nvarchar](50) NOT NULL,
    [Provider]      [nvarchar](50) NOT NULL,
    [LastUpdated]   [datetimeoffset](7) NULL,
);
ALTER TABLE [dbo].[UserExternalProvider] ADD CONSTRAINT [UQ_UserExternalProvider_Provider] UNIQUE([Provider], [UserId]);
CREATE TABLE [dbo].[UserExternalProviderSecurityGroup] (
    [Id]                       [bigint] IDENTITY(1,1) NOT NULL,
    [UserExternalProviderId]   [bigint] NOT NULL,
    [GroupId]                  [nvarchar](max) NOT NULL,
);
");
        // OUTER APPLY keeps users whose JSON yields no row, so ISNULL still gives them the
        // '0001-01-01' fallback and the three NOT NULL alterations can succeed. PasswordHashed has
        // no path, so OPENJSON reads the property of the same name.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalization - User: Migrating Users'

UPDATE [dbo].[User] SET
    [AccessTokensNotBefore] = ISNULL(jsonValues.[AccessTokensNotBefore], '0001-01-01'),
    [RefreshTokensNotBefore] = ISNULL(jsonValues.[RefreshTokensNotBefore], '0001-01-01'),
    [LastModified] = ISNULL(jsonValues.LastModified, '0001-01-01'),
    [PasswordHashed] = jsonValues.PasswordHashed
FROM [dbo].[User]
OUTER APPLY OPENJSON([JSON]) WITH (
    [AccessTokensNotBefore]     [datetimeoffset](7) '$.AccessTokensNotBefore',
    [RefreshTokensNotBefore]    [datetimeoffset](7) '$.RefreshTokensNotBefore',
    [LastModified]              [datetimeoffset](7) '$.LastModified',
    [PasswordHashed]            [nvarchar](200) 
) as jsonValues

ALTER TABLE [dbo].[User] ALTER COLUMN [AccessTokensNotBefore] [datetimeoffset](7) NOT NULL
ALTER TABLE [dbo].[User] ALTER COLUMN [RefreshTokensNotBefore] [datetimeoffset](7) NOT NULL
ALTER TABLE [dbo].[User] ALTER COLUMN [LastModified] [datetimeoffset](7) NOT NULL
");
        // The temp table gives each identity an id while keeping its user and its zero-based
        // position in the Identities array, which OPENJSON returns as the key. Claims are matched
        // back to their identity through that pair. For example, a user with two identities gets
        // temp ids 1 and 2 at positions 0 and 1, and claims inside the second element join to id
        // 2. IDENTITY_INSERT copies those ids into UserIdentity unchanged, so
        // UserIdentityClaim.UserIdentityId points at the same rows. COLLATE DATABASE_DEFAULT
        // avoids collation conflicts between the temp table and User. Claims are keyed by claim
        // name, and a missing flag becomes 0.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalization - User: Migrating User Identities'

CREATE TABLE #UserIdentity (
    [Id]        [bigint] IDENTITY(1,1) NOT NULL,
    [UserId]    [nvarchar](50) COLLATE DATABASE_DEFAULT NOT NULL,
    [Index]     [bigint] NOT NULL,
    [Provider]  [nvarchar](50) COLLATE DATABASE_DEFAULT NOT NULL
);

INSERT INTO #UserIdentity (UserId, [Index], [Provider])
SELECT DISTINCT
    [User].Id as 'UserId',
    userIdentity.[key] as [Index],
    JSON_VALUE(userIdentity.value, '$.IdentityProviderName') as [Provider]
FROM [User]
CROSS APPLY OPENJSON([JSON], '$.Identities') userIdentity

SET IDENTITY_INSERT [UserIdentity] ON

INSERT INTO [UserIdentity] ([Id], [UserId], [Provider])
SELECT [Id], [UserId], [Provider] 
FROM #UserIdentity

SET IDENTITY_INSERT [UserIdentity] OFF

PRINT 'Normalization - User: Migrating User Identity Claims'

INSERT INTO [UserIdentityClaim]
SELECT
    ui.Id as [UserIdentityId],
    claims.[key],
    jsonValues.[Value],
    COALESCE(jsonValues.[IsIdentifyingClaim], 0) as [IsIdentifyingClaim],
    COALESCE(jsonValues.[IsServerSideOnly], 0) as [IsServerSideOnly]
FROM [User]
CROSS APPLY OPENJSON([User].Json, '$.Identities') userIdentity
CROSS APPLY OPENJSON(userIdentity.value, '$.Claims') claims
CROSS APPLY OPENJSON(claims.value) WITH (
    [Value]                 nvarchar(max) '$.Value',
    [IsIdentifyingClaim]    BIT '$.IsIdentifyingClaim',
    [IsServerSideOnly]      BIT '$.IsServerSideOnly'
) AS jsonValues
INNER JOIN #UserIdentity ui 
    ON [User].Id = ui.UserId
    AND userIdentity.[key] = ui.[Index]
");  
        // SecurityGroups is keyed by provider name, so OPENJSON's key becomes Provider. The second
        // insert reads the JSON again and joins back to the new UserExternalProvider rows by user
        // and provider name to get each generated Id. OUTER APPLY yields a NULL group for a
        // provider without GroupIds, and the WHERE clause drops that row. DISTINCT removes
        // repeated group ids.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalization - User: Migrating User Security Groups'

INSERT INTO [UserExternalProvider] ([UserId], [Provider], [LastUpdated])
SELECT DISTINCT
    [User].Id as 'UserId',
    userIdentity.[key] as [Provider],
    JSON_VALUE(userIdentity.value, '$.LastUpdated') as [LastUpdated]
FROM [User]
CROSS APPLY OPENJSON([User].Json, '$.SecurityGroups') userIdentity
ORDER BY [UserId], [Provider]

INSERT INTO [UserExternalProviderSecurityGroup] ([UserExternalProviderId], [GroupId])
SELECT DISTINCT [UserExternalProvider].Id as UserExternalProviderId, groups.value as GroupId
FROM [UserExternalProvider]
INNER JOIN [User] on [UserExternalProvider].UserId = [User].Id
CROSS APPLY OPENJSON([User].Json, '$.SecurityGroups') userIdentity
OUTER APPLY OPENJSON(userIdentity.value, '$.GroupIds') groups
WHERE groups.value is not null
AND userIdentity.[key] COLLATE DATABASE_DEFAULT = [UserExternalProvider].[Provider]
");
        // Keys come only after all data is loaded. WITH CHECK validates the existing rows, so an
        // unmatched child row makes this batch fail. The cascades mean deleting a User removes its
        // identities, claims, providers and security groups.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalization - User: Add constraints to User Tables'

ALTER TABLE [dbo].[UserIdentity]        ADD CONSTRAINT PK_UserIdentity_Id       PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[UserIdentityClaim]   ADD CONSTRAINT PK_UserIdentityClaim_Id  PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[UserExternalProvider]   ADD CONSTRAINT PK_UserExternalProvider_Id  PRIMARY KEY CLUSTERED ([Id]);

ALTER TABLE [dbo].[UserIdentity]        WITH CHECK ADD CONSTRAINT [FK_UserIdentity_UserId]              FOREIGN KEY([UserId])         REFERENCES [dbo].[User] ([Id]) ON DELETE CASCADE
ALTER TABLE [dbo].[UserIdentityClaim]   WITH CHECK ADD CONSTRAINT [FK_UserIdentityClaim_UserIdentityId] FOREIGN KEY([UserIdentityId]) REFERENCES [dbo].[UserIdentity] ([Id]) ON DELETE CASCADE

ALTER TABLE [dbo].[UserExternalProvider]              WITH CHECK ADD CONSTRAINT [FK_UserExternalProvider_UserId]                  FOREIGN KEY([UserId])       REFERENCES [dbo].[User] ([Id]) ON DELETE CASCADE
ALTER TABLE [dbo].[UserExternalProviderSecurityGroup] WITH CHECK ADD CONSTRAINT [FK_UserExternalProviderSecurityGroup_UserExternalProviderId] FOREIGN KEY([UserExternalProviderId])   REFERENCES [dbo].[UserExternalProvider] ([Id]) ON DELETE CASCADE
       ");
        // The JSON column is dropped last because every data batch above reads it.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalization - User: Drop JSON column'

ALTER TABLE [dbo].[User] DROP COLUMN [JSON]
"); 
    }
}

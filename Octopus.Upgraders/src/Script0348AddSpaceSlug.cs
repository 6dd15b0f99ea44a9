/*
 * Adds a required, unique Slug column to Space by rebuilding the table. A temporary SQL function
 * derives slugs from names while rows are copied into a new table, which then replaces the old
 * one. Duplicate slugs are then given numeric suffixes, keys and unique constraints are recreated,
 * and the function is dropped. The order matters: the function must exist during the copy, and
 * slugs must be deduplicated before UQ_SpaceSlugUnique is added.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0348AddSpaceSlug : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No migration for export/import (Octopus servers are upgraded in place)
        // See comments in ExportHandler.IncludeScriptRunnerInfo
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // GenerateSlug lowercases the name and removes the first character outside 0-9, a-z and
        // space one at a time until PATINDEX finds none, then turns spaces into hyphens, e.g. "My
        // Space!" becomes "my space" and then "my-space".
        commandExecutor.ExecuteNonQuery(
            $@"CREATE FUNCTION [dbo].[GenerateSlug]
(   
    @str VARCHAR(100)
)
RETURNS VARCHAR(100)
AS
BEGIN
DECLARE @IncorrectCharLoc SMALLINT
SET @str = LOWER(@str)
SET @IncorrectCharLoc = PATINDEX('%[^0-9a-z ]%',@str)
WHILE @IncorrectCharLoc > 0
BEGIN
SET @str = STUFF(@str,@IncorrectCharLoc,1,'')
SET @IncorrectCharLoc = PATINDEX('%[^0-9a-z ]%',@str)
END
SET @str = REPLACE(@str,' ','-')
RETURN @str
END");
        // The default constraints are dropped from the old table first so they can be recreated
        // under the same names on Tmp_Space. The copy takes an exclusive table lock, and an empty
        // Space table skips it.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.Space
	DROP CONSTRAINT DF_Space_LastModified

ALTER TABLE dbo.Space
	DROP CONSTRAINT DF_SpaceIsPrivate

CREATE TABLE dbo.Tmp_Space
	(
	Id nvarchar(50) NOT NULL,
	Name nvarchar(20) NOT NULL,
	Slug nvarchar(20) NOT NULL,
	IsDefault bit NOT NULL,
	JSON nvarchar(MAX) NOT NULL,
	TaskQueueStopped bit NOT NULL,
	DataVersion timestamp NOT NULL,
	LastModified datetimeoffset(7) NOT NULL,
	IsPrivate bit NOT NULL,
	PrivateSpaceOwner nvarchar(50) NULL
	)  ON [PRIMARY]
	 TEXTIMAGE_ON [PRIMARY]

ALTER TABLE dbo.Tmp_Space SET (LOCK_ESCALATION = TABLE)

ALTER TABLE dbo.Tmp_Space ADD CONSTRAINT
	DF_Space_LastModified DEFAULT '0001-01-01' FOR LastModified

ALTER TABLE dbo.Tmp_Space ADD CONSTRAINT
	DF_SpaceIsPrivate DEFAULT ((0)) FOR IsPrivate

IF EXISTS(SELECT * FROM dbo.Space)
	 EXEC('INSERT INTO dbo.Tmp_Space (Id, Name, Slug, IsDefault, JSON, TaskQueueStopped, LastModified, IsPrivate, PrivateSpaceOwner)
		SELECT Id, Name, dbo.GenerateSlug(Name), IsDefault, JSON, TaskQueueStopped, LastModified, IsPrivate, PrivateSpaceOwner FROM dbo.Space WITH (HOLDLOCK TABLOCKX)')

DROP TABLE dbo.Space

EXECUTE sp_rename N'dbo.Tmp_Space', N'Space', 'OBJECT' 
");
        // Rows sharing a slug are numbered by Id, and every row after the first has its last
        // character replaced by rownum - 1. SUBSTRING from position 0 returns the first LEN - 1
        // characters, so a second "dev" becomes "de1" and a third becomes "de2".
        commandExecutor.ExecuteNonQuery(@"
WITH cte AS (
    SELECT 
        Slug, 
        Id, 
        ROW_NUMBER() OVER (
            PARTITION BY Slug
            ORDER BY Slug, Id) rownum
    FROM 
        dbo.Space
) 
UPDATE cte 
SET Slug = CONCAT(SUBSTRING(Slug, 0, LEN(Slug)), (rownum - 1))
WHERE rownum > 1
");
        // Dropping the old table removed its key and indexes, so they are recreated here; the slug
        // constraint only succeeds because duplicates were renamed above.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.Space ADD CONSTRAINT
	PK_Space_Id PRIMARY KEY CLUSTERED 
	(
	Id
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

CREATE NONCLUSTERED INDEX IX_Space_DataVersion ON dbo.Space
	(
	DataVersion
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

ALTER TABLE dbo.Space ADD CONSTRAINT
	UQ_SpaceNameUnique UNIQUE NONCLUSTERED 
	(
	Name
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

ALTER TABLE dbo.Space ADD CONSTRAINT
	UQ_SpaceSlugUnique UNIQUE NONCLUSTERED 
	(
	Slug
	) WITH( STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]

");
        // The function was only needed for the copy.
        commandExecutor.ExecuteNonQuery("DROP FUNCTION [dbo].[GenerateSlug]");
    }
}

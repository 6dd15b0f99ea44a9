/*
 * Rebuilds ProjectGroup so that Description is its own column instead of living inside the JSON.
 * The old table is renamed, rows are copied into a new table, constraints and indexes are added,
 * and the old table is dropped, and these steps must run in this order.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0405NormaliseProjectGroups : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Dropping the constraints frees their names, which are unique per schema, so the new
            // table can reuse them.
            commandExecutor.ExecuteNonQuery(@"
EXEC sp_rename 'dbo.ProjectGroup', 'ProjectGroup_Old'

ALTER TABLE [dbo].[ProjectGroup_Old] DROP CONSTRAINT IF EXISTS PK_ProjectGroup_Id
ALTER TABLE [dbo].[ProjectGroup_Old] DROP CONSTRAINT IF EXISTS UQ_ProjectGroupUniqueNamePerSpace
");
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProjectGroup] (
    [Id]            nvarchar(50) not null,
    [SpaceId]       nvarchar(50) not null,
    [Name]          nvarchar(200) not null,
    [Description]   nvarchar(max) null,
    [DataVersion]   timestamp not null,
);
");
            // Rows are copied 1000 at a time in Id order. With 2,500 rows the offsets are 0, 1000
            // and 2000, and offset 3000 inserts nothing and ends the loop. The server fills
            // DataVersion.
            commandExecutor.ExecuteNonQuery(@"
DECLARE @BatchSize INT = 1000;
DECLARE @StartRow INT = 0;

WHILE 1 = 1
BEGIN
    INSERT INTO [dbo].[ProjectGroup] ([Id], [Name], [SpaceId], [Description]) 
    SELECT
	    Id,
	    Name,
	    SpaceId,
        JSON_VALUE(JSON, '$.Description')
    FROM [dbo].[ProjectGroup_Old]
    ORDER BY Id
    OFFSET @StartRow ROWS FETCH NEXT @BatchSize ROWS ONLY

    IF @@ROWCOUNT = 0
        BREAK;

    SET @StartRow = @StartRow + @BatchSize;
END
");

            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[ProjectGroup] ADD CONSTRAINT PK_ProjectGroup_Id PRIMARY KEY CLUSTERED (Id);
ALTER TABLE [dbo].[ProjectGroup] ADD CONSTRAINT [UQ_ProjectGroupUniqueNamePerSpace] UNIQUE([Name], [SpaceId]);

CREATE NONCLUSTERED INDEX [IX_ProjectGroup_DataVersion] ON dbo.[ProjectGroup] ([DataVersion]);
CREATE NONCLUSTERED INDEX [IX_ProjectGroup_SpaceId] ON dbo.[ProjectGroup] ([SpaceId]);
       ");

            commandExecutor.ExecuteNonQuery("DROP TABLE IF EXISTS [dbo].[ProjectGroup_Old]");
        }
    }
}

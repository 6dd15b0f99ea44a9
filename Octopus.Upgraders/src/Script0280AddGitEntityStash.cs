/*
 * Creates the GitEntityStash table in the database and leaves the export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0280AddGitEntityStash : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Database only right now
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each row belongs to a project and is deleted with it through the cascading foreign
            // key. The unique constraint allows only one row per project and OCL file name, and
            // the document body is kept as binary in JSONBlob.
            commandExecutor.ExecuteNonQuery(@"
            CREATE TABLE [dbo].GitEntityStash (
                [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_GitEntityStash_Id] PRIMARY KEY CLUSTERED,
            [ProjectId] nvarchar(50) NOT NULL CONSTRAINT [FK_GitEntityStash_ProjectId] FOREIGN KEY(ProjectId) REFERENCES [dbo].Project ([Id]) ON DELETE CASCADE,
            [OclFileName] NVARCHAR(30) NOT NULL,
            [SpaceId] nvarchar(50) NOT NULL,
                JSONBlob varbinary(max) NOT NULL
                )

            ALTER TABLE [dbo].GitEntityStash ADD CONSTRAINT [UQ_GitEntityStash] UNIQUE([ProjectId], OclFileName)");
        }
    }
}

/*
 * Reshapes the ArgoCDApplication and ArgoCDApplicationSource tables, emptying both first so that
 * new NOT NULL columns without defaults can be added. On the source table, the key is rebuilt as a
 * uniqueidentifier and Name is dropped. ValueFiles, SourceType, DataVersion and LastModified are
 * added, and several column sizes and nullability settings change. The statements run one at a
 * time in the order shown.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0582UpdateArgoCDApplication : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Deleting every row first is what lets Uid and Manifest be added as NOT NULL with no
            // default; on a table with rows these ALTERs would be rejected.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [dbo].ArgoCDApplication;");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplication] 
ADD [Uid] UNIQUEIDENTIFIER NOT NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplication] 
ADD [Manifest] NVARCHAR(MAX) NOT NULL");

            commandExecutor.ExecuteNonQuery(@"DELETE FROM [dbo].ArgoCDApplicationSource;");

            // The primary key must be dropped before its Id column can be dropped. The new Id
            // column must then exist before the key is recreated on it.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
DROP CONSTRAINT [PK_ArgoCDApplicationSource_Id]");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
DROP COLUMN [Id]");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ADD [Id] UNIQUEIDENTIFIER NOT NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ADD CONSTRAINT [PK_ArgoCDApplicationSource_Id] PRIMARY KEY CLUSTERED ([Id])");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ADD [ValueFiles] NVARCHAR(MAX) NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
DROP COLUMN [Name]");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ALTER COLUMN [Ref] NVARCHAR(200) NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ALTER COLUMN [RepositoryUrl] NVARCHAR(2000) NOT NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ALTER COLUMN [Path] NVARCHAR(500) NOT NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ADD [SourceType] NVARCHAR(50) NOT NULL");

            // A timestamp column is filled by SQL Server itself on every insert and update, so it
            // needs no default.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ADD [DataVersion] [timestamp] NOT NULL");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource] 
ADD [LastModified] [datetimeoffset](7) NOT NULL");
        }
    }
}

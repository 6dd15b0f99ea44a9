/*
 * Adds two columns to the SupportRequest table: a bit flag that existing rows and later inserts
 * get as 0 through a named default constraint that is kept, and a nullable blob id.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0592UpdateSupportRequest : UpgradeScript
{
    /// <summary>
    /// Export sets are left unchanged; only the database schema moves forward.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    } 
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[SupportRequest] 
                ADD [IncludeSystemReport] [bit] NOT NULL CONSTRAINT DF_SupportRequest_IncludeSystemReport DEFAULT 0,
                    [SystemReportBlobId] [nvarchar](250) NULL
            ");
    }
}

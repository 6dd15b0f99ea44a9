/*
 * Creates the StepPackage table, which stores each step package's zip archive as binary data next
 * to its step id and version, and leaves the export set unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0313CreateStepPackageTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Id is the clustered primary key and can hold up to 511 characters. ZipArchive is
        // varbinary(max), so a whole archive is kept in a single row.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[StepPackage] (
    [Id] [nvarchar](511) NOT NULL,
    [StepId] [nvarchar](255) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [ZipArchive] [varbinary](max) NOT NULL,
    CONSTRAINT [PK_StepPackage_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)");
    }
}

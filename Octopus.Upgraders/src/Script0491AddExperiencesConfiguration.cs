/*
 * Inserts a Configuration row with Id 'experiences' whose JSON sets Enabled to true; the export
 * set step does nothing.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0491AddExperiencesConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor,
        DbUp.Engine.Output.IUpgradeLog log)
    {
        // The doubled quotes are verbatim-string escapes, so the stored value is the JSON object
        // with Enabled true.
        commandExecutor.ExecuteNonQuery(@"
DECLARE @ExperiencesId nvarchar(50) = 'experiences'

INSERT INTO [dbo].[Configuration] ([Id],[JSON])
VALUES (@ExperiencesId, '{""Enabled"":true}')");
    }
}

/*
 * Gives every version-controlled project's JSON a PersistenceSettings.ConversionState object with
 * VariablesAreInGit set to false. Any ConversionState already present is replaced.
 */
using System.Data.Common;
using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0329InitializeGitConversionState : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Sets the 'VariablesAreInGit' state to false for all version controlled projects.
            commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[Project]
SET JSON = JSON_MODIFY(JSON, '$.PersistenceSettings.ConversionState',  JSON_QUERY(N'{ ""VariablesAreInGit"":false }'))
WHERE JSON_VALUE([Json], '$.PersistenceSettings.Type') = 'VersionControlled'");
        }
    }
}

/*
 * Seeds a Configuration row with Id 'platformhubconnection' that holds default version-controlled
 * persistence settings as JSON; the export set step does nothing.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0490AddPlatformHubConnectionConfiguration: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {

            // The doubled quotes are C# verbatim-string escapes, so SQL receives ordinary JSON.
            // That JSON has base path .octopus/, default branch main, an empty Url and empty
            // Credentials, and both Git conversion flags false. The literal ends with a newline
            // before its closing quote, so the stored JSON carries a trailing line break.
            commandExecutor.ExecuteNonQuery(@"
                DECLARE @PlatformHubConnectionId nvarchar(50) = 'platformhubconnection'

                INSERT INTO [dbo].[Configuration] ([Id],[JSON])
                VALUES (@PlatformHubConnectionId, '{""PersistenceSettings"":{""BasePath"":"".octopus/"",""DefaultBranch"":""main"",""ProtectedDefaultBranch"":false,""Url"":"""",""Credentials"":{},""ProtectedBranchNamePatterns"":[],""Type"":""VersionControlled"",""ConversionState"":{""VariablesAreInGit"":false,""RunbooksAreInGit"":false}}}
')");
        }
    }
}

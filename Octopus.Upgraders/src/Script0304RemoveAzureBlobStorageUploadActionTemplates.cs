/*
 * Deletes azure-blob-storage-upload action templates and their stored versions. The export set is
 * left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0304RemoveAzureBlobStorageUploadActionTemplates : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Both deletes are sent as one batch and match on ActionType.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [dbo].[ActionTemplate] WHERE ActionType = 'azure-blob-storage-upload'
 DELETE FROM [dbo].[ActionTemplateVersion] WHERE ActionType = 'azure-blob-storage-upload'");
    }
}

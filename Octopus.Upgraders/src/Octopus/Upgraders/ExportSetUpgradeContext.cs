/*
 * Carries the encryption service that export set upgrade scripts receive through UpgradeExportSet.
 */
namespace Octopus.Upgraders
{
    public class ExportSetUpgradeContext
    {
        public ExportSetUpgradeContext(IUpgradeScriptEncryption exportSetEncryption)
        {
            this.ExportSetEncryption = exportSetEncryption;
        }

        public IUpgradeScriptEncryption ExportSetEncryption { get; }
    }
}

using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// UpgradeDocument does nothing, so matching User documents are left as they are.
    /// </summary>
    class Script0359UpdateAuthProviderNameForUserLogins : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "User";

        protected override string FilterTerm => "Identities";

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            // We don't want to rename Providers as their used as part of resource filenames, so see no benefit in changing them.
        }
    }
}

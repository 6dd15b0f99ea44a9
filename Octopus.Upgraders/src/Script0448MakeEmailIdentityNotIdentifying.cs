/*
 * Marks email claims as not identifying, but only for identities whose provider equals the name in
 * a field. That name is passed to the SQL as a parameter.
 */
using System.Collections.Generic;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0448MakeEmailIdentityNotIdentifying: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        readonly string identityProviderName = "Active Directory";

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only claims that are still identifying are updated, so running the statement again
            // changes nothing. Claims from other providers are left alone.
            commandExecutor.ExecuteNonQuery(@"
PRINT 'UserIdentityClaim: Making Email Claim Not Identifying'
                
UPDATE [dbo].[UserIdentityClaim]
SET [IsIdentifyingClaim] = 0
FROM [dbo].[UserIdentityClaim] uic
JOIN [dbo].[UserIdentity] ui ON uic.[UserIdentityId] = ui.[Id]
WHERE uic.[Key] = 'email' AND ui.[Provider] = @identityProviderName AND uic.[IsIdentifyingClaim] = 1
", new Dictionary<string, object>()
            {
                {"identityProviderName", identityProviderName}
            });
        }
    }
}

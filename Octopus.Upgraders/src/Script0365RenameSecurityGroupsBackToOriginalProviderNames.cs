/*
 * For User documents, renames the keys of the SecurityGroups JSON object using the same rules as
 * the external identifier rollback. " (built-in)" is stripped from listed providers, and a plain
 * key with a built-in twin is dropped. "Octopus - Username / Password (built-in)" becomes
 * "Octopus" when an "Octopus" key exists, replacing that key. Documents with no SecurityGroups, or
 * with no "(built-in)" key, are left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0365RenameSecurityGroupsBackToOriginalProviderNames : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "User";
        protected override string FilterTerm => "SecurityGroups";

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            var ourProviders = new List<string>
            {
                "Active Directory",
                "Octopus - Guest",
                "LDAP",
                "Octopus - Username / Password",
                "Azure AD",
                "Google Apps",
                "Octopus ID",    
                "Okta"
            };

            if (json["SecurityGroups"] == null)
                return;

            // Keys are provider names and values are the group JSON, which is carried over as is.
            var securityGroups = json["SecurityGroups"].ToObject<Dictionary<string, JObject>>();

            if (securityGroups.None(identity => identity.Key.Contains("(built-in)")))
            {
                //The migration is no longer needed as we've already got updated SecurityGroups
                return;
            }

            // Dictionary.Add throws on a duplicate key, so the twin-skipping branches below are
            // what keep each renamed key unique.
            var newSecurityGroups = new Dictionary<string, JObject>();
            foreach (var (oldSecurityGroupKeyName, groupJson) in securityGroups)
            {
                var oldSecurityGroupKeyNameWithoutBuiltin = oldSecurityGroupKeyName.Replace(" (built-in)", "");
                // With no "Octopus" key present, this key falls through to the general rule and
                // becomes "Octopus - Username / Password".
                if (oldSecurityGroupKeyName == "Octopus - Username / Password (built-in)")
                {
                    if (securityGroups.Keys.Any(k => k == "Octopus"))
                    {
                        newSecurityGroups.Add("Octopus", groupJson);
                        continue;
                    }
                }
                if(oldSecurityGroupKeyName == "Octopus" && securityGroups.Keys.Contains("Octopus - Username / Password (built-in)"))
                    continue;
                
                if (ourProviders.Contains(oldSecurityGroupKeyNameWithoutBuiltin))
                {
                    if (oldSecurityGroupKeyName.Contains("(built-in)"))
                    {
                        newSecurityGroups.Add(oldSecurityGroupKeyNameWithoutBuiltin, groupJson);
                        continue;
                    }
                    if (!securityGroups.Keys.Contains(oldSecurityGroupKeyNameWithoutBuiltin + " (built-in)"))
                    {
                        newSecurityGroups.Add(oldSecurityGroupKeyName, groupJson);
                    }
                }
                else
                {
                    newSecurityGroups.Add(oldSecurityGroupKeyName, groupJson);
                }
            }

            // The rebuilt dictionary replaces the whole SecurityGroups property.
            json["SecurityGroups"] = JObject.FromObject(newSecurityGroups);
        }
    }
}

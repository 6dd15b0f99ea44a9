/*
 * Strips the " (built-in)" suffix from a user's identity provider names and drops the duplicates
 * this would create. A user with no built-in identity is left unchanged; otherwise each identity
 * is cloned and then renamed, kept or dropped, and the resulting new array replaces Identities.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0363RollbackUserIdentitiesNameChange : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "User";

        protected override string FilterTerm => "Identities";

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

            var children = json["Identities"]!.Children().ToList();

            if (children
                .Select(i => i["IdentityProviderName"].ToString())
                .ToArray()
                .None(providerName => providerName.Contains("(built-in)")))
            {
                return;
            }

            var updatedIdentities = new JArray();
            foreach (var identity in children)
            {
                // Cloning leaves children untouched, so the lookups against it below still see the
                // original names.
                var newIdentity = identity.DeepClone();
                var providerName = newIdentity["IdentityProviderName"]!.ToString();
                var providerNameWithoutBuildIn = providerName.Replace(" (built-in)", "");
                // A built-in username/password identity becomes "Octopus" when the user already
                // has an "Octopus" identity, and the next check drops that existing "Octopus"
                // entry, so only one is left.
                if (providerName == "Octopus - Username / Password (built-in)" && children.Any(i => i["IdentityProviderName"].ToString() == "Octopus"))
                {
                    newIdentity["IdentityProviderName"] = "Octopus";
                    updatedIdentities.Add(newIdentity);
                    continue;
                }
                if (providerName == "Octopus" && children.Any(i => i["IdentityProviderName"].ToString() == "Octopus - Username / Password (built-in)"))
                {
                    continue;
                }

                // For listed providers the built-in entry wins: ["Okta", "Okta (built-in)"] yields
                // one "Okta" taken from the built-in clone, because a plain "Okta" is kept only
                // when it has no built-in twin. Unlisted names such as "Octopus" are copied as
                // they are.
                if (ourProviders.Contains(providerNameWithoutBuildIn))
                {
                    if (providerName.Contains("(built-in)"))
                    {
                        newIdentity["IdentityProviderName"] = providerNameWithoutBuildIn;
                        updatedIdentities.Add(newIdentity);
                    }
                    else if (children.None(i => i["IdentityProviderName"]!.ToString() == providerNameWithoutBuildIn + " (built-in)"))
                    {
                        updatedIdentities.Add(newIdentity);
                    }
                }
                else
                {
                    updatedIdentities.Add(newIdentity);
                }
            }
            json["Identities"] = updatedIdentities;
        }
    }
}

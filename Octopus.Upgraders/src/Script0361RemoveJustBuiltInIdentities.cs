/*
 * Empties a user's Identities array when every identity in it comes from one of the listed
 * providers with the " (built-in)" suffix. A user with any other identity is left untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0361RemoveJustBuiltInIdentities : SimpleJsonColumnUpgraderScript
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
            // For example, ["Okta (built-in)", "LDAP (built-in)"] is emptied, but adding a plain
            // "Okta" keeps the whole array; an array that is already empty passes All and is
            // replaced by a new empty one.
            if (json["Identities"].Children().ToList().All(identity => ourProviders.Any(provider => identity["IdentityProviderName"].ToString() == provider + " (built-in)")))
            {
                json["Identities"] = new JArray();
            }
        }
    }
}

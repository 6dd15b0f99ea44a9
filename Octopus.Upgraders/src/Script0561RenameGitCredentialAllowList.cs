/*
 * For each GitCredential document the base class hands over, removes the EnforceHttps and
 * UrlAllowListSettings properties and sets RepositoryRestrictions to disabled with no allowed
 * repositories.
 */
using System.Collections.Generic;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0561RenameGitCredentialAllowList : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "GitCredential";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // With Newtonsoft, removing a property that is absent just returns false, so documents
        // without these keys pass unchanged.
        json.Remove("EnforceHttps");
        json.Remove("UrlAllowListSettings");
        // Any RepositoryRestrictions value already in the document is replaced, not merged. The
        // result is always Enabled false with an empty array.
        json["RepositoryRestrictions"] = new JObject
        {
            {"Enabled", false},
            {"AllowedRepositories", new JArray()}
        };
    }
}

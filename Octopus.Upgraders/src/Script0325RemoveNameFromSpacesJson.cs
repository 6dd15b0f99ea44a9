/*
 * Deletes the Name property from Space JSON documents, passing "Name" as the filter term. The
 * ContainsKey check leaves documents without it untouched.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0325RemoveNameFromSpacesJson : SimpleJsonColumnUpgraderScript
{
    private const string NameKey = "Name";

    protected override string TableName => "Space";
    protected override string? FilterTerm => NameKey;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        if (json.ContainsKey(NameKey))
        {
            json.Remove(NameKey);
        }
    }
}

/*
 * Upgrades each DeploymentProcess JSON document for the new process model. Every step lacking a
 * slug gets one generated from its Name that differs from slugs already seen. ProcessOrder is set
 * to all step slugs in step order, and ProcessTemplateUsages is reset to an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Shared.Util;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0568AddNewProcessModelPropertiesToDeploymentProcess : SimpleJsonColumnUpgraderScript
{
    private const string NameField = "Name";
    private const string SlugField = "Slug";
    private const string StepsField = "Steps";

    protected override string TableName => "DeploymentProcess";
    protected override string FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        var generatedSlugs = new List<string>();
        // Requires a Steps array whose elements are all objects.
        var steps = json[StepsField]!.Value<JArray>().Cast<JObject>().ToList();
        foreach (var step in steps)
        {
            var slug = step[SlugField]?.Value<string>();
            if (!string.IsNullOrWhiteSpace(slug))
            {
                // Track the existing slug to ensure we don't generate a duplicate later
                generatedSlugs.Add(slug);
                continue;
            }

            var newSlug = SlugGenerator.GenerateSlug(step.Value<string>(NameField), generatedSlugs.Contains);
            step[SlugField] = newSlug;
            generatedSlugs.Add(newSlug);
        }

        // Overwrites any existing ProcessOrder; because kept and new slugs were appended as steps
        // were visited, it matches step order.
        json["ProcessOrder"] = new JArray(generatedSlugs);
        
        json["ProcessTemplateUsages"] = new JArray();
    }
}

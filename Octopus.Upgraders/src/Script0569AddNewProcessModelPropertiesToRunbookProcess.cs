/*
 * Gives each runbook process step a slug and records the step order. Each document's Steps are
 * walked in order. A non-blank Slug is kept; otherwise one is generated from the step's Name. The
 * collected slugs become ProcessOrder, and ProcessTemplateUsages starts as an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Shared.Util;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.UpgradeScripts;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0569AddNewProcessModelPropertiesToRunbookProcess : SimpleJsonColumnUpgraderScript
{
    private const string NameField = "Name";
    private const string SlugField = "Slug";
    private const string StepsField = "Steps";

    protected override string TableName => "RunbookProcess";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        var slugs = new List<string>();

        // Steps must be present as an array. ToList takes a snapshot before the steps are changed.
        foreach (var step in json[StepsField]!.Value<JArray>()!.Cast<JObject>().ToList())
        {
            var existingSlug = step[SlugField]?.Value<string>();
            if (!string.IsNullOrWhiteSpace(existingSlug))
            {
                slugs.Add(existingSlug);
                continue;
            }

            var stepName = step.Value<string>(NameField);
            // The predicate counts a candidate as taken when an earlier step in this document
            // already holds it.
            var stepSlug = SlugGenerator.GenerateSlug(stepName, slug => slugs.Contains(slug));
            step[SlugField] = stepSlug;
            slugs.Add(stepSlug);
        }

        json["ProcessOrder"] = new JArray(slugs);
        json["ProcessTemplateUsages"] = new JArray();
    }
}

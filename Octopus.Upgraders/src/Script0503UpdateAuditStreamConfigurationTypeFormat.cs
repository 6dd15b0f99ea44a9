/*
 * Rewrites the audit-stream configuration document, replacing the assembly-qualified $type of its
 * StreamConfiguration with a short Type name.
 */
using System;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0503UpdateAuditStreamConfigurationTypeFormat : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Configuration";
    protected override string FilterTerm => "$type";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Only the document with id audit-stream is changed; all others are returned untouched.
        if (documentId != "audit-stream")
        {
            return;
        }
        
        // Null-conditional access leaves rawTypeString null when StreamConfiguration or its $type
        // is missing, and null maps to null below.
        var rawTypeString = json["StreamConfiguration"]?["$type"]?.Value<string>();
        var newTypeString = rawTypeString switch
        {
            "Octopus.Core.Auditing.AuditStream.OpenTelemetryAuditStreamConfiguration, Octopus.Core" => "OpenTelemetry",
            "Octopus.Core.Auditing.AuditStream.SumoLogicAuditStreamConfiguration, Octopus.Core" => "SumoLogic",
            "Octopus.Core.Auditing.AuditStream.SplunkAuditStreamConfiguration, Octopus.Core" => "Splunk",
            _ => null
        };

        // Unknown or missing type names leave the document unchanged, so an already converted
        // document, which has no $type, is skipped.
        if (newTypeString == null)
        {
            return;
        }
        
        // For example, a $type of the Splunk configuration class becomes Type "Splunk", and the
        // $type property is removed.
        json["StreamConfiguration"]!["Type"] = newTypeString;
        (json["StreamConfiguration"] as JObject)!.Remove("$type");
    }
}

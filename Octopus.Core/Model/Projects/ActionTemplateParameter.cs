/*
 * A mutable parameter definition whose display settings hold its control type; IsCertificate
 * compares the Octopus.ControlType setting with Certificate, ignoring case.
 */
using System.Collections.Generic;
using Octopus.Variables;

namespace Octopus.Core.Model.Projects;

/// <summary>A parameter (variable template) of a step template, project or library variable set.</summary>
public class ActionTemplateParameter
{
    /// <summary>
    /// Empty string by default, so a parameter built with the parameterless constructor has no name
    /// until one is set.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Label { get; set; }
    public string? HelpText { get; set; }
    public PropertyValue? DefaultValue { get; set; }
    public IDictionary<string, string>? DisplaySettings { get; set; }

    public ActionTemplateParameter()
    {
    }

    public ActionTemplateParameter(string name) => Name = name;
    public bool IsCertificate() => string.Equals(GetControlType(), "Certificate", System.StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Null when the Octopus.ControlType key is absent; e.g. a value of certificate still makes
    /// IsCertificate true, because that comparison ignores case.
    /// </summary>
    public string? GetControlType() => DisplaySettings.TryGetValue("Octopus.ControlType", out var controlType) ? controlType : null;
}

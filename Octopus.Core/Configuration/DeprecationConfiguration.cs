namespace Octopus.Core.Configuration;

/// <summary>
/// The "deprecations" configuration document: which legacy behaviours are still switched on.
/// </summary>
public class DeprecationConfiguration
{
    public bool ScriptCSLegacyMode { get; set; }
    public bool ExampleEndpointLegacyMode { get; set; }
}

/*
 * Shared property names for reading and editing step-package fields in action JSON.
 */
namespace Octopus.Upgraders.CommonUpgraders.SpfDeprecation;

internal static class SpfPropertyKeys
{
    public const string Properties = "Properties";
    public const string Inputs = "Inputs";
    public const string StepPackageVersion = "StepPackageVersion";
    public const string ActionType = "ActionType";
    public const string StepPackageInputsReferenceId = "StepPackageInputsReferenceId";
}

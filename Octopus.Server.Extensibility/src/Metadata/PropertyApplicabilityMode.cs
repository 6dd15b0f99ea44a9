/*
 * A dependent setting applies when the other setting has any value, or only one specific value.
 */
namespace Octopus.Server.Extensibility.Metadata
{
    public enum PropertyApplicabilityMode
    {
        ApplicableIfHasAnyValue,
        ApplicableIfSpecificValue
    }
}

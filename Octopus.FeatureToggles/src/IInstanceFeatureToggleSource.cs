/*
 * Answers synchronously whether an instance-wide feature toggle is on for this server.
 */
namespace Octopus.FeatureToggles
{
    public interface IInstanceFeatureToggleSource
    {
        bool IsEnabled(InstanceFeatureToggle toggle);
    }
}

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>Whether a failed deployment waits for someone to decide what to do: by the environment's setting, always, or never.</summary>
public enum GuidedFailureMode
{
    EnvironmentDefault,
    On,
    Off
}

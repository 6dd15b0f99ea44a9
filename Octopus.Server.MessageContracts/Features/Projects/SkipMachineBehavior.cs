namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>Which deployment targets a deployment leaves out when they become unavailable.</summary>
public enum SkipMachineBehavior
{
    None,
    SkipUnavailableMachines
}

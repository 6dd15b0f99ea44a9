namespace Octopus.Core.Resources.Triggers;

/// <summary>What fires a project trigger: a deployment target event, or a schedule.</summary>
public enum TriggerFilterType
{
    Machine,
    Schedule
}

using System.Diagnostics;

namespace Octopus.AI;

/// <summary>
/// The activity source that the recovery agent's spans start on.
/// </summary>
public static class TelemetryConstants
{
    public static readonly ActivitySource RecoveryAgentTaskSource = new("Octopus.AI.RecoveryAgent");
}

using System.Collections.Generic;

namespace Octopus.Core.Model.Projects;

/// <summary>A deployment or runbook process: its steps, in order.</summary>
public interface IProcess
{
    List<DeploymentStep> Steps { get; }
}

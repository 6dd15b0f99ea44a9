using System;

namespace Octopus.Core.Infrastructure.ResolutionTracking;

/// <summary>Names the container that resolved a service: one identifier for each container built.</summary>
public class ContainerProvenance
{
    public string ContainerIdentifier { get; } = Guid.NewGuid().ToString("N");
}

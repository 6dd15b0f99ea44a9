using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Metadata;

/// <summary>The types that a template's parameters take.</summary>
public class Metadata
{
    public List<TypeMetadata> Types { get; set; } = new();
}

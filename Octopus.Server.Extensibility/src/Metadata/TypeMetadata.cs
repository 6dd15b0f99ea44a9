/*
 * One named type and the settings it is made of.
 */
using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Metadata;

public class TypeMetadata
{
    public string? Name { get; set; }
    public List<PropertyMetadata> Properties { get; set; } = new();
}

namespace Octopus.Core.Resources;

/// <summary>Where a project import reads its archive from.</summary>
public abstract class ProjectImportSource
{
}

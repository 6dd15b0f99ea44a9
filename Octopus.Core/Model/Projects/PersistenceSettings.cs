namespace Octopus.Core.Model.Projects;

/// <summary>Where a project keeps its process and runbooks; a project without any keeps them in the database.</summary>
public abstract class PersistenceSettings
{
    /// <summary>Names the kind stored (Database or Git).</summary>
    public abstract string Type { get; }
}

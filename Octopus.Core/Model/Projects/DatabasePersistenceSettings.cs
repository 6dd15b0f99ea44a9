namespace Octopus.Core.Model.Projects;

/// <summary>A project that keeps its process and runbooks in the database.</summary>
public class DatabasePersistenceSettings : PersistenceSettings
{
    public override string Type => "Database";
}

namespace Octopus.Core.Model.Events.Archive;

/// <summary>The store of how many archived event files are kept, one document with a fixed id.</summary>
public static class ArchiveLimitConfigurationStore
{
    public const string SingletonId = "archivelimit";
}

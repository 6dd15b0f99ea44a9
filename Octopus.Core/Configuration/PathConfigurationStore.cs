namespace Octopus.Core.Configuration;

/// <summary>The store of the path configuration, kept as one document with a fixed id.</summary>
public static class PathConfigurationStore
{
    public const string SingletonId = "paths";
}

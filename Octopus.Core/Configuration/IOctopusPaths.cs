namespace Octopus.Core.Configuration;

/// <summary>The folders under the server's home directory.</summary>
public interface IOctopusPaths
{
    string ImportsDirectory { get; }
    string ArtifactsDirectory { get; }
    string TaskLogDirectory { get; }
}

namespace Octopus.Shared.Configuration;

/// <summary>
/// Where the server keeps its files.
/// </summary>
public interface IHomeConfiguration
{
    string HomeDirectory { get; }
}

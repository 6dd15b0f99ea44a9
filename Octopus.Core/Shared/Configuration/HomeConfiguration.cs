/*
 * Holds the server's home directory, fixed at construction.
 */
namespace Octopus.Shared.Configuration;

public class HomeConfiguration(string homeDirectory) : IHomeConfiguration
{
    public string HomeDirectory { get; } = homeDirectory;
}

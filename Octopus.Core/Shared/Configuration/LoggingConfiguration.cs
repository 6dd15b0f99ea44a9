using System.IO;

namespace Octopus.Shared.Configuration;

/// <summary>The server's logs are kept in the Logs folder of its home directory.</summary>
public class LoggingConfiguration(IHomeConfiguration home) : ILoggingConfiguration
{
    public string LogsDirectory => Path.Combine(home.HomeDirectory, "Logs");
}

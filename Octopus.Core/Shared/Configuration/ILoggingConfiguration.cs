namespace Octopus.Shared.Configuration;

/// <summary>Where the server writes its own logs.</summary>
public interface ILoggingConfiguration
{
    string LogsDirectory { get; }
}

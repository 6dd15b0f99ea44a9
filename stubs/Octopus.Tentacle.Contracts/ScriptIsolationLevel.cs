// Stand-in for the maker's Octopus.Tentacle.Contracts library (not served).
namespace Octopus.Tentacle.Contracts;

/// <summary>Whether a script runs alone on its agent or beside others.</summary>
public enum ScriptIsolationLevel
{
    NoIsolation,
    FullIsolation
}

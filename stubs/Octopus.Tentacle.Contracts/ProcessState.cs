// Stand-in for the maker's Octopus.Tentacle.Contracts library (not served).
namespace Octopus.Tentacle.Contracts;

/// <summary>Where a script that an agent runs has got to.</summary>
public enum ProcessState
{
    Pending,
    Running,
    Complete
}

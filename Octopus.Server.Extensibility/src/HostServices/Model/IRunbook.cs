namespace Octopus.Server.Extensibility.HostServices.Model;

/// <summary>The document of a runbook; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IRunbook
{
}

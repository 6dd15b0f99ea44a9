namespace Octopus.Server.Extensibility.HostServices.Model;

/// <summary>The document of a Git reference; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IGitReference
{
}

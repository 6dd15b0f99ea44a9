namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Lifecycles;

/// <summary>The document of a lifecycle; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface ILifecycle
{
}

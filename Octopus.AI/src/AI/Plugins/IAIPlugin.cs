namespace Octopus.AI.Plugins;

/// <summary>
/// A set of kernel functions that a language model may call; the module registers each as its
/// own type.
/// </summary>
public interface IAIPlugin
{
}

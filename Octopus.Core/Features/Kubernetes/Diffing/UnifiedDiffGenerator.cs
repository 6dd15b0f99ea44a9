using DiffPlex.Renderer;

namespace Octopus.Core.Features.Kubernetes.Diffing;

/// <summary>A line diff of two manifests in the unified format.</summary>
public static class UnifiedDiffGenerator
{
    /// <summary>Null when the texts are the same.</summary>
    public static string? Generate(string from, string to, int contextLines = 3, string fromName = "a.txt", string toName = "b.txt")
        => from == to ? null : UnidiffRenderer.GenerateUnidiff(from, to, fromName, toName, false, false, contextLines);
}

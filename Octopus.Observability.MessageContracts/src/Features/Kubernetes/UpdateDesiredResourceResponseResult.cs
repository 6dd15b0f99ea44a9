/*
 * String tiny type for update results, built through an internal constructor.
 */
using JetBrains.Annotations;
using Octopus.TinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class UpdateDesiredResourceResponseResult : CaseInsensitiveStringTinyType
{
    /// <summary>
    /// Internal, so outside this assembly, instances come only from the conversion methods.
    /// </summary>
    [UsedImplicitly]
    internal UpdateDesiredResourceResponseResult(string value) : base(value)
    {
    }
}

public static class UpdateDesiredResourceResponseResultExtensionMethods
{
    [return: System.Diagnostics.CodeAnalysis.NotNullIfNotNull(nameof(value))]
    public static UpdateDesiredResourceResponseResult? ToUpdateDesiredResourceResponseResult(this string? value)
    {
        // Null stays null; any other string is wrapped without checking it against the known
        // result names.
        return value is null ? null : new UpdateDesiredResourceResponseResult(value);
    }
}

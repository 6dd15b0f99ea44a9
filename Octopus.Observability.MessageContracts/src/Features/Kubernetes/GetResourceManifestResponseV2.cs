/*
 * Variant of the manifest reply in which every field, including the live manifest, is optional.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetResourceManifestResponseV2
{
    /// <summary>
    /// No constructor is declared, so the implicit public one leaves all three properties null
    /// until set.
    /// </summary>
    [Optional]
    public string? LiveManifest { get; set; }
    
    [Optional]
    public string? DesiredManifest { get; set; }
    
    [Optional]
    public LiveResourceDiffV2? Diff { get; set; }
}

public class LiveResourceDiffV2
{
    /// <summary>
    /// Same shape as LiveResourceDiff but a separate type, so a diff from one reply version cannot
    /// be assigned to the other.
    /// </summary>
    public LiveResourceDiffV2(string left, string right, string diff)
    {
        Left = left;
        Right = right;
        Diff = diff;
    }

    [Required]
    public string Left { get; set; }
    
    [Required]
    public string Right { get; set; }
    
    [Required]
    public string Diff { get; set; }
}

/*
 * Reply holding a resource's live manifest text, with an optional desired manifest and an optional
 * LiveResourceDiff comparing two texts.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

[MessageContract]
public class GetResourceManifestResponse
{
    protected GetResourceManifestResponse()
    {
    }
    
    /// <summary>
    /// Only the live manifest is set here; DesiredManifest and Diff stay null until assigned.
    /// </summary>
    public GetResourceManifestResponse(string liveManifest)
    {
        LiveManifest = liveManifest;
    }

    [Required]
    public string LiveManifest { get; private set; }
    
    [Optional]
    public string? DesiredManifest { get; set; }
    
    [Optional]
    public LiveResourceDiff? Diff { get; set; }
}

public class LiveResourceDiff
{
    /// <summary>
    /// There is no parameterless constructor, so a diff is built through this constructor with all
    /// three strings, each marked Required.
    /// </summary>
    public LiveResourceDiff(string left, string right, string diff)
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

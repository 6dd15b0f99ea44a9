/*
 * Builds a one-line description of the current Octopus space, project and Git ref, which the agent
 * appends to its instructions.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;
using Environment = System.Environment;

namespace Octopus.Ai;

public class AIChatContext
{
    /// <summary>
    /// Shared instance with all three values unset; setting its properties would change the context
    /// seen by every caller that uses it.
    /// </summary>
    public static AIChatContext Empty = new();
    public SpaceId? SpaceId { get; set; }
    public ProjectId? ProjectId { get; set; }
    public GitRef? GitRef { get; set; }

    /// <summary>
    /// Appends each value that is set, in the order SpaceId, ProjectId, GitRef, with no separator
    /// between them. If none is set, the text becomes the "unset" sentence; for example, only
    /// SpaceId set gives "The current Octopus context is: SpaceId: " followed by the id.
    /// </summary>
    public string GetMetadata()
    {
        var s = "The current Octopus context is: ";
        if (SpaceId != null)
        {
            s += $"SpaceId: {SpaceId}";
        }

        if (ProjectId != null)
        {
            s += $"ProjectId: {ProjectId}";
        }

        if (GitRef != null)
        {
            s += $"GitRef: {GitRef}";
        }

        if (s.Equals("The current Octopus context is: "))
        {
            s = "The current Octopus context is unset.";
        }

        return s;
    }
}

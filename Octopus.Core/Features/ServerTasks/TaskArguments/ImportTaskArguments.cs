/*
 * Holds the space, import source and password carried by a project import task.
 */
using Octopus.Core.Resources;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.ServerTasks.TaskArguments;

/// <summary>The arguments of a project import task.</summary>
public class ImportTaskArguments
{
    /// <summary>
    /// These start null despite their non-nullable types, so they read as null until assigned.
    /// </summary>
    public SpaceId SpaceId { get; set; } = null!;
    public ProjectImportSource ImportSource { get; set; } = null!;
    public SensitiveString Password { get; set; } = null!;
}

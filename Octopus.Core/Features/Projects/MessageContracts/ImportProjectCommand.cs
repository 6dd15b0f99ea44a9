using Octopus.Core.Resources;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>Queues the import of an archive's projects into a space.</summary>
public class ImportProjectCommand : ICommand<ImportProjectCommand, ImportProjectResponse>
{
    public required SpaceId SpaceId { get; set; }
    public required ProjectImportSource ImportSource { get; set; }
    public string? Password { get; set; }
}

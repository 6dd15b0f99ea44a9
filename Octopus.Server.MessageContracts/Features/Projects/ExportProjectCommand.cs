using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>Queues the export of projects, encrypted with the password given.</summary>
public class ExportProjectCommand : ICommand<ExportProjectCommand, ExportProjectResponse>
{
    public List<ProjectId> IncludedProjectIds { get; set; } = new();
    public SensitiveValue Password { get; set; } = new();
}

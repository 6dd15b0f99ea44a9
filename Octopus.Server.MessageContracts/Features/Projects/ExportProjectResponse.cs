/*
 * Result of an export: the projects included and the task id, kept as a plain string.
 */
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.Projects;

public record ExportProjectResponse(List<ProjectId> ProjectIds, string TaskId);

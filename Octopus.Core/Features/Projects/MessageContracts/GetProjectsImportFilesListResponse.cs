/*
 * The import files listed for a space, returned for a list request.
 */
namespace Octopus.Core.Features.Projects.MessageContracts;

public record GetProjectsImportFilesListResponse(ProjectImportFile[] Files);

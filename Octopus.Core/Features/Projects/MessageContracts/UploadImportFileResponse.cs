/*
 * Answers an upload with the import file that it produced.
 */
namespace Octopus.Core.Features.Projects.MessageContracts;

public record UploadImportFileResponse(ProjectImportFile File);

/*
 * Lists the names of the project import files already uploaded for a space. The space's upload
 * directory is created first, so a new or empty space returns an empty array instead of failing.
 * Only file names are returned; Path.GetFileName strips the directory part.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Projects.MessageContracts;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Shared.Util;
using System.IO;
using Octopus.ImportExport.Import;

namespace Octopus.ImportExport.Handlers
{
    class GetProjectsImportFilesListRequestHandler : IHandleRequest<GetProjectsImportFilesListRequest, GetProjectsImportFilesListResponse>
    {
        private readonly UploadedFilePathProvider paths;
        private readonly IOctopusFileSystem fileSystem;

        public GetProjectsImportFilesListRequestHandler(UploadedFilePathProvider paths, IOctopusFileSystem fileSystem)
        {
            this.paths = paths;
            this.fileSystem = fileSystem;
        }

        public async Task<GetProjectsImportFilesListResponse> Handle(GetProjectsImportFilesListRequest request, CancellationToken cancellationToken)
        {
            // All the work is synchronous, and awaiting a completed task only satisfies the async
            // signature.
            await Task.CompletedTask;

            var uploadDirectory = paths.UploadedProjectImportFileDirectory(request.SpaceId);
            fileSystem.EnsureDirectoryExists(uploadDirectory);

            var files = fileSystem.EnumerateFiles(uploadDirectory);

            return new GetProjectsImportFilesListResponse(files.Select(f => new ProjectImportFile(Path.GetFileName(f))).ToArray());
        }
    }
}

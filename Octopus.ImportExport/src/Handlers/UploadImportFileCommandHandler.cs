/*
 * Saves an uploaded import archive into a space's imports folder and returns the stored path
 * wrapped in a ProjectImportFile. Handle rejects empty uploads and strips any directory part from
 * the client-supplied name. It then looks up the space to get its id and validates the name before
 * SaveToImportsFolder writes the stream. Path-length failures from the file system are rethrown as
 * OctopusPathTooLongException.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Projects.MessageContracts;
using Octopus.Core.Infrastructure;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Core.Validation;
using Octopus.Data.Model;
using Octopus.ImportExport.Import;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.Handlers
{
    class UploadImportFileCommandHandler : IHandleCommand<UploadImportFileCommand, UploadImportFileResponse>
    {
        readonly UploadedFilePathProvider paths;
        readonly IOctopusFileSystem fileSystem;
        readonly IReadOnlyDocumentStore<Space, string> spaceDocumentStore;

        public UploadImportFileCommandHandler(UploadedFilePathProvider paths, IOctopusFileSystem fileSystem, IReadOnlyDocumentStore<Space, string> spaceDocumentStore)
        {
            this.paths = paths;
            this.fileSystem = fileSystem;
            this.spaceDocumentStore = spaceDocumentStore;
        }

        public async Task<UploadImportFileResponse> Handle(UploadImportFileCommand command, CancellationToken cancellationToken)
        {
            // Empty files are rejected before any space lookup or disk write.
            if (command.File.Length == 0)
            {
                throw new DomainException("The uploaded file had length equal to 0. Please upload a non-empty file.");
            }

           //Get sanitised filename
            var rawFilename = Path.GetFileName(command.File.Filename);
            var spaceDocument = await spaceDocumentStore.GetAsync(command.SpaceId.Value, cancellationToken);
            var spaceId = spaceDocument.Id.ToSpaceId();
            // Validation runs on the name after Path.GetFileName has removed directories, so
            // 'a/b/file.zip' is checked as 'file.zip'. The error message still quotes the name as
            // uploaded.
            if (!PathSegmentValidator.IsValid(rawFilename))
            {
                throw new DomainException($"Import file name '{command.File.Filename}' contains invalid characters.");
            }

            return new UploadImportFileResponse(new ProjectImportFile(await SaveToImportsFolder(command.File.OpenStream(), spaceId, rawFilename, cancellationToken)));
        }

        async Task<string> SaveToImportsFolder(Stream importStream, SpaceId spaceId, string fileName, CancellationToken cancellationToken)
        {
            var extension = Path.GetExtension(fileName);
            extension ??= ".zip";
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            
            // The stored name is rebuilt from the base name and extension, and the path provider
            // places it under this space's upload location.
            var nonClashingFilePath = paths.UploadedProjectImportFilePath(spaceId, $"{fileNameWithoutExtension}{extension}");

            try
            {
                // The directory is created first so that opening the file below does not fail on a
                // missing folder.
                fileSystem.EnsureDirectoryExists(paths.UploadedProjectImportFileDirectory(spaceId));
                // FileMode.Create replaces any existing file at this path. FileShare.Read lets
                // other readers open the file while the copy runs.
                await using (var inputFileStream = fileSystem.OpenFile(nonClashingFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                {
                    await importStream.CopyToAsync(inputFileStream, cancellationToken);
                    return nonClashingFilePath;
                }

            }
            catch (PathTooLongException)
            {
                throw new OctopusPathTooLongException();
            }
            catch (IOException ex)
            {
                // An IOException with this HResult is also reported as a path-length failure. Any
                // other IOException is rethrown unchanged.
                if (ex.HResult == -2147024773)
                    throw new OctopusPathTooLongException();
                throw;
            }
        }
    }
}

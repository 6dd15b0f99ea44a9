/*
 * Opens an export archive with the user's password and summarises what an import would bring in,
 * without writing anything. The handler builds a manifest reader from the password, reads the
 * manifest from the zip and checks that it was read with the right password. It then groups
 * manifest entries by document type into name lists for the response. Channels and runbooks are
 * nested under the project whose id matches their parent id. Decryption and JSON parse failures
 * become domain exceptions with messages meant for the user.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Features.Projects.MessageContracts;
using Octopus.Data.Model;
using Octopus.ImportExport;
using Octopus.ImportExport.Import;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.ImportExport.Handlers
{
    public class GetProjectsImportPreviewCommandHandler : IHandleCommand<GetProjectsImportPreviewCommand, GetProjectsImportPreviewResponse>
    {
        readonly ManifestReaderWriterFactory manifestReaderWriterFactory;

        public GetProjectsImportPreviewCommandHandler(ManifestReaderWriterFactory manifestReaderWriterFactory)
        {
            this.manifestReaderWriterFactory = manifestReaderWriterFactory;
        }

        public async Task<GetProjectsImportPreviewResponse> Handle(GetProjectsImportPreviewCommand command, CancellationToken cancellationToken)
        {
            // Nothing here is awaited. The completed task only keeps the method async.
            await Task.CompletedTask;

            // This check sits before the try, so a blank password gets its own message instead of
            // the wrong-password one.
            if (string.IsNullOrWhiteSpace(command.Password.NewValue))
                throw new Core.Model.Exceptions.DomainException("Please specify a valid password");

            try
            {
                // The password is wrapped as a sensitive string before it reaches the factory, and
                // the reader that comes back is bound to it.
                var manifestReaderWriter = manifestReaderWriterFactory.Create(command.Password.NewValue.ToSensitiveString());
                // Reading can throw CryptographicException or JsonReaderException, and the catch
                // blocks below turn these into domain exceptions.
                var manifest = manifestReaderWriter.ReadManifestFromZip(command.ImportSource, command.SpaceId);

                // A null manifest means no manifest was found at the root of the zip.
                if (manifest == null)
                    throw new Core.Model.Exceptions.DomainException("The import file is invalid (cannot locate manifest in the root of the export file).");
                // The manifest's Hello value must equal a fixed marker. A missing Hello or any
                // other value gets the same wrong-password message as a CryptographicException.
                if (manifest.Hello?.Value != "Cephalopod")
                    throw new Core.Model.Exceptions.DomainException("The password provided was incorrect, and did not match the password used when the data was exported.");

                // Each argument filters the whole entry list by exact document type, so the
                // manifest is scanned once per category. The arguments are positional and must
                // follow the response constructor's parameter order. Entries of unlisted types are
                // left out. For projects, the Channel and Runbook entries whose ParentId equals
                // the project's Id are attached; for example, a project P1 lists both channels
                // with ParentId P1. Worker pools match any type ending in WorkerPool, and only
                // DynamicWorkerPool is flagged as dynamic.
                return new GetProjectsImportPreviewResponse(manifest.Entries
                                                                .Where(e => e.DocumentType == "SpaceAccount")
                                                                .Select(a => a.Name)
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType == "Certificate")
                                                                .Select(c => c.Name)
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType == "StaticDeploymentEnvironment")
                                                                .Select(e => e.Name)
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType == "Feed")
                                                                .Select(e => e.Name)
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType == "Lifecycle")
                                                                .Select(l => l.Name)
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType == "Project")
                                                                .Select(p => new ProjectSummary(p.Name, 
                                                                                                manifest.Entries.Where(e => e.DocumentType == "Channel")
                                                                                                    .Where(c => c.ParentId == p.Id)
                                                                                                     .Select(x => x.Name)
                                                                                                     .ToArray(),
                                                                                                manifest.Entries.Where(e => e.DocumentType == "Runbook")
                                                                                                    .Where(c => c.ParentId == p.Id)
                                                                                                    .Select(x => x.Name)
                                                                                                    .ToArray()))
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType.EndsWith("WorkerPool"))
                                                                .Select(e => new WorkerPoolSummary(e.Name, e.DocumentType == "DynamicWorkerPool"))
                                                                .ToArray(),
                                                            manifest.Entries
                                                                .Where(e => e.DocumentType == "SpaceGitCredential")
                                                                .Select(g => g.Name)
                                                                .ToArray()
                                                          );
            }
            catch (CryptographicException)
            {
                // A decryption failure gives the same message as a bad Hello marker, so callers
                // cannot tell the two cases apart.
                throw new Core.Model.Exceptions.DomainException("The password provided was incorrect, and did not match the password used when the data was exported.");
            }
            catch (JsonReaderException)
            {
                // Only JSON parse errors are translated here. Other exceptions raised while
                // reading the zip pass through unchanged.
                throw new Core.Model.Exceptions.DomainException("The manifest file was malformed and could not be deserialized.");
            }
        }
    }
}

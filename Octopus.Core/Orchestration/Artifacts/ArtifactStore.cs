/*
 * Saves an artifact's content under its content attachment key and then adds the artifact
 * document; both overloads keep this order, so the record is added only after the content save has
 * returned.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Halibut;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;

namespace Octopus.Core.Orchestration.Artifacts;

/// <summary>The content goes to the attachment store under the artifact's key, the record to the documents.</summary>
public class ArtifactStore(IAttachmentStore attachments, IDocumentStore<Artifact, string> artifacts) : IArtifactStore
{
    public async Task Save(Artifact artifact, string localFilePath, CancellationToken cancellationToken)
    {
        // The file stream is disposed as soon as the attachment save finishes, before the document
        // is added.
        await using (var content = File.OpenRead(localFilePath))
            await attachments.Save(artifact.ContentAttachmentKey.Value, content, cancellationToken);
        await artifacts.Add(artifact, cancellationToken);
    }

    public async Task Save(Artifact artifact, DataStream content, CancellationToken cancellationToken)
    {
        using var buffer = new MemoryStream();
        await content.WriteToAsync(buffer, cancellationToken);
        // The data stream has been copied fully into memory, and resetting the position lets the
        // save read from the start instead of the end.
        buffer.Position = 0;
        await attachments.Save(artifact.ContentAttachmentKey.Value, buffer, cancellationToken);
        await artifacts.Add(artifact, cancellationToken);
    }
}

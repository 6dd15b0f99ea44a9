/*
 * Turns a project import source into the extractor that can fetch its export archive, choosing by
 * the source's runtime type. A source that comes from another space is read from an artifact of
 * that server task, and an uploaded source is read from the uploaded file in the given space. The
 * two injected Factory delegates build the extractors, so this class holds no other state.
 */
using System;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Import;

internal class ExportExtractorFactory : IExportExtractorFactory
{
    readonly TaskArtifactExportSetExtractor.Factory taskArtifactExportSetExtractorFactory;
    readonly UploadedFileExportSetExtractor.Factory uploadedFileExportSetExtractorFactory;

    public ExportExtractorFactory(
        TaskArtifactExportSetExtractor.Factory taskArtifactExportSetExtractorFactory,
        UploadedFileExportSetExtractor.Factory uploadedFileExportSetExtractorFactory)
    {
        this.taskArtifactExportSetExtractorFactory = taskArtifactExportSetExtractorFactory;
        this.uploadedFileExportSetExtractorFactory = uploadedFileExportSetExtractorFactory;
    }

    /// <summary>
    /// The space ID is passed on only for uploads, since the uploaded file's path depends on the
    /// space. The task-artifact extractor searches every space partition, so it needs only the task
    /// ID.
    /// </summary>
    public IExportSetExtractor GetExtractor(ProjectImportSource projectImportSource, SpaceId spaceId)
    {
        if (projectImportSource is ProjectImportFromSpaceSource projectImportFromSpaceSource)
        {
            return taskArtifactExportSetExtractorFactory(projectImportFromSpaceSource.TaskId);
        }

        if (projectImportSource is ProjectImportFromUploadSource projectImportFromUploadSource)
        {
            return uploadedFileExportSetExtractorFactory(projectImportFromUploadSource.UploadedFileId, spaceId);
        }

        // Any source type other than the two handled above fails here rather than returning null.
        throw new NotImplementedException();
    }
}

using System;
using Octopus.Core.Model.Projects;

namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>
    /// The entry point of an import; ImportDocuments returns each imported project with its
    /// mapping.
    /// </summary>
    interface IRootDocumentSource : IDocumentSource
    {
        Type ModelType { get; }

        void ProcessDocumentsForExport(ExportContext context, string[] ids);
        (Project Project, ImportedDocumentMapping<Project, string> ProjectImportResult)[] ImportDocuments(ImportContext context);
    }

    /// <summary>
    /// The root source of one entry-point model, which a dependency spider picks by its type.
    /// </summary>
    interface IRootDocumentSource<TModel, TKey> : IRootDocumentSource
    {
    }
}

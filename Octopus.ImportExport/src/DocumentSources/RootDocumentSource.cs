/*
 * Base for document sources that start an export or import on their own, from string ids or from
 * the import context alone.
 */
using System;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Tenants;
using Octopus.Data.Model;

namespace Octopus.ImportExport.DocumentSources
{
    abstract class RootDocumentSource<TModel, TKey> : DocumentSourceBase<TModel, TKey>, IRootDocumentSource<TModel, TKey> where TModel : class, IId<TKey>
    {
        public abstract void ProcessDocumentsForExport(ExportContext context, string[] ids);
        
        /// <summary>
        /// Import returns project and mapping pairs whatever TModel is.
        /// </summary>
        public abstract (Project, ImportedDocumentMapping<Project, string>)[] ImportDocuments(ImportContext context);
        /// <summary>
        /// Exposes TModel at runtime.
        /// </summary>
        public Type ModelType => typeof(TModel);
    }

}

/*
 * Raised when an original id has no cached mapping for a model type; the message names the id and
 * type and points to ImportDocuments.
 */
#nullable enable

using System;

namespace Octopus.ImportExport.DocumentSources
{
    internal class IdMappingNotFoundException : Exception
    {
        public IdMappingNotFoundException(string originalIdNotInCache, Type modelType)
            : base($"Id {originalIdNotInCache} was not in cache for type {modelType}. This error can occur if you are calling GetImportedDocuments rather than ImportDocuments on a document source")
        {
        }
    }
}

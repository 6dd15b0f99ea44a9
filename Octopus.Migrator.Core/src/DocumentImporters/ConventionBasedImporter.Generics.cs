/*
 * Supplies the step that turns an imported document into the destination document under a given
 * destination ID, both for documents keyed by string IDs and for documents keyed by another type.
 */
using FluentValidation;
using Octopus.Core.Util;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters;

public abstract class ConventionBasedImporter<TDocument> : ConventionBasedImporterBase<TDocument, string>
    where TDocument : class, IId
{
    protected ConventionBasedImporter(ISystemLog systemLog, IValidator<TDocument> validator) : base(systemLog, validator)
    {
    }

    /// <summary>Documents with no validator are written without one.</summary>
    protected ConventionBasedImporter(ISystemLog systemLog) : base(systemLog, null)
    {
    }
    protected override TDocument ConvertToDestinationDocument(ImportedDocument source, string destinationId)
    {
        return source.ImportWithId<TDocument, string>(destinationId);
    }
}

public abstract class ConventionBasedImporter<TDocument, TKey> : ConventionBasedImporterBase<TDocument, TKey>
    where TDocument : class, IId<TKey>
{
    protected ConventionBasedImporter(ISystemLog systemLog, IValidator<TDocument> validator) : base(systemLog, validator)
    {
    }
    /// <summary>
    /// The string destination ID is converted to the document's database key type before import, so
    /// a document whose key is not a string receives an ID of its own key type.
    /// </summary>
    protected override TDocument ConvertToDestinationDocument(ImportedDocument source, string destinationId)
    {
        return source.ImportWithId<TDocument, TKey>(destinationId.ConvertToDatabaseKeyType<TKey>());
    }
}

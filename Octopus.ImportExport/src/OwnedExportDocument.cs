/*
 * Export wrapper that also records a parent object; BuildManifest copies ParentId, the parent's id
 * as a string, into the manifest entry.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport;

public class OwnedExportDocument<TModel, TModelKey, TParent, TParentKey> : ExportDocument<TModel, TModelKey>, IOwnedExportDocument
    where TModel : class, IId<TModelKey>
    where TParent : IId<TParentKey>
{
    public OwnedExportDocument(TModel document, TParent parent) : base(document)
    {
        Parent = parent;
    }

    public TParent Parent { get; }
    public string ParentId => Parent.Id.ToString();
}

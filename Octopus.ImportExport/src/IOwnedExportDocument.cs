/*
 * An export document that belongs to a parent, identified by ParentId.
 */
namespace Octopus.ImportExport
{
    public interface IOwnedExportDocument
    {
        string ParentId { get; }
    }
}

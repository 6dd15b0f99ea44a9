/*
 * Chooses between exporting a full document or a partial one.
 */
namespace Octopus.ImportExport
{
    public enum ExportType
    {
        FullDocument,
        PartialDocument
    }
}

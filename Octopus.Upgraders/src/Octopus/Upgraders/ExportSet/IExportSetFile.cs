/*
 * One exported document: its id and its raw JSON text.
 */
namespace Octopus.Upgraders.ExportSet;

public interface IExportSetFile
{
    string DocumentId { get; }
    string JsonString { get; set; }
}

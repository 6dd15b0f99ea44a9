/*
 * File-based store of exported documents, read by type or id and written back by id.
 */
using System.Collections.Generic;

namespace Octopus.Upgraders.ExportSet;

public interface IExportSet
{
    string[] SchemaVersions { get; set; }
    IExportSetFile? TryGet<TKey>(TKey id);
    IEnumerable<IExportSetFile> GetAll(string documentType);
    void SaveExportSetFile(string id, string json);
    void AddExportSetFile(string id, string documentType, string name, string json);
}

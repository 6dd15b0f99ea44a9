/*
 * Base export arguments that carry the password for the export's encryption.
 */
using Octopus.Data.Model;

namespace Octopus.ImportExport.Export;

public class ExportTaskArguments<TEntryPointModel>
{
    public SensitiveString Password { get; set; }
}

/*
 * Writes an export's package references, taking a sensitive password and a date stamp along with
 * task logging and cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;
using Octopus.ImportExport.DocumentSources;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.Export
{
    interface IExportPackageReferenceWriter
    {
        Task WritePackageReferences(IReadOnlyList<ExportPackageReference> packageReferences,SensitiveString password,string dateStamp, ITaskLog taskLog, CancellationToken cancellationToken);
    }
}

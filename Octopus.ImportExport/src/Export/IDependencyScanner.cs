using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Export
{
    /// <summary>
    /// A scanner of any entry point; the exporter picks the one of its entry point's types.
    /// </summary>
    interface IDependencyScanner
    {
    }

    /// <summary>
    /// Finds every document reachable from an export's entry point within one space.
    /// </summary>
    interface IDependencyScanner<TEntryPointModel, TEntryPointModelId, in TTaskArguments> : IDependencyScanner
        where TEntryPointModel : IId<TEntryPointModelId>
        where TTaskArguments : ExportTaskArguments<TEntryPointModel>
    {
        Task<ExportDocument[]> Scan(SpaceId spaceId, TTaskArguments taskArguments, ITaskLog log, CancellationToken cancellationToken);
    }
}

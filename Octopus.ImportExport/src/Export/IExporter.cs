/*
 * Entry point for exporting: runs an export in a space for an entry-point model, whose id type and
 * task argument type are given as generic arguments.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Export
{
    public interface IExporter
    {
        /// <summary>
        /// The constraints tie the task arguments' type to the entry-point model.
        /// </summary>
        Task Export<TEntryPointModel, TEntryPointModelId, TExportTaskArguments>(SpaceId spaceId,
            TExportTaskArguments taskArguments, CancellationToken cancellationToken)
            where TEntryPointModel : IId<TEntryPointModelId>
            where TExportTaskArguments : ExportTaskArguments<TEntryPointModel>;
    }
}

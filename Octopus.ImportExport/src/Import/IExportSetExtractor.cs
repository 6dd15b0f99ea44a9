/*
 * Exposes an export archive as a stream, stages it asynchronously with a string result, and cleans
 * up afterwards with logging.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.ImportExport.Import
{
    public interface IExportSetExtractor
    {
        Stream GetArchive();
        Task<string> Stage(ITaskLog taskLog, CancellationToken cancellationToken);
        void Cleanup(ITaskLog taskLog);
    }


}

using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Persistence.Database;

/// <summary>The database context of the current unit of work (one bus message), shared by its handlers.</summary>
public interface IOctopusDbContextProvider
{
    Task<OctopusDbContext> GetAsync(CancellationToken cancellationToken);
}

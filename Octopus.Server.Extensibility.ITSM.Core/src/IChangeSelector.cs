/*
 * Picks one change from candidates, or returns null if none fits.
 */
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core;

public interface IChangeSelector
{
    Change? SelectBestChange(IEnumerable<Change> changes);
}

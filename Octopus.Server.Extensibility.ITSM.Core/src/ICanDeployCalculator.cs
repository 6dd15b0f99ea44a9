/*
 * Decides from a change whether a deployment may proceed.
 */
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ITSM.Core;

public interface ICanDeployCalculator
{
    CanDeployResult Calculate(Change change);
}

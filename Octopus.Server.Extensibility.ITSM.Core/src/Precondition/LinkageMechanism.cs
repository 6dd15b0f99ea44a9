/*
 * Records how an execution came to be linked to a change.
 */
namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public enum LinkageMechanism
{
    ManuallyLinked,
    AutomaticallyCreated,
    TitleTextMatched,
    RedeployAgainstPriorChange,
}

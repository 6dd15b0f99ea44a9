/*
 * Holds an action decided by a calculator plus optional approval and schedule metadata, with
 * helpers that test the action. IsValid requires metadata only when the action is Run.
 */
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public class CanDeployResult
{
    public CanDeployResult(CanDeployResponseAction action, CanDeployResultMetadata? metadata = null)
    {
        Action = action;
        Metadata = metadata;
    }

    public CanDeployResponseAction Action { get; }
    public CanDeployResultMetadata? Metadata { get; }

    public bool IsRun()
    {
        return Action == CanDeployResponseAction.Run;
    }

    public bool IsWait()
    {
        return Action == CanDeployResponseAction.Wait;
    }

    public bool IsTerminate()
    {
        return Action == CanDeployResponseAction.Terminate;
    }

    /// <summary>
    /// Run with null metadata is invalid. Wait or Terminate are valid with or without metadata, so
    /// a Terminate with null metadata returns true.
    /// </summary>
    public bool IsValid()
    {
        if (IsRun() && Metadata == null)
            return false;

        return true;
    }
}

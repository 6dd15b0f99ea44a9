using Octopus.Core.Model.Triggers;

namespace Octopus.Core.Resources.Triggers;

/// <summary>A trigger's action that runs a runbook.</summary>
public class RunRunbookAction : TriggerAction
{
    public string RunbookId { get; private set; } = string.Empty;

    public void ChangeRunbookId(string runbookId) => RunbookId = runbookId;
}

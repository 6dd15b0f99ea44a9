namespace Octopus.Core.Model.Triggers;

/// <summary>The base of the stored TriggerAction kinds, told apart by their ActionType.</summary>
public abstract class TriggerAction
{
}

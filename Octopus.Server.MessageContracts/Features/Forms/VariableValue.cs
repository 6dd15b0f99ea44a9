namespace Octopus.Server.MessageContracts.Features.Forms;

/// <summary>A form control that prompts for a variable's value.</summary>
public class VariableValue
{
    public required string Name { get; init; }
    public required string Label { get; init; }
}

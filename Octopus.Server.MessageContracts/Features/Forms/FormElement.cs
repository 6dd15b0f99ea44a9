/*
 * One element of a Form: a name, a control typed as object so any control class such as
 * VariableValue fits, and whether a value is required.
 */
namespace Octopus.Server.MessageContracts.Features.Forms;

public class FormElement
{
    public required string Name { get; init; }
    public required object Control { get; init; }
    public bool IsValueRequired { get; init; }
}

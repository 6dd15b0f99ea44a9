using Octopus.Core.RelationalStorage;

namespace Octopus.Core.Validation;

/// <summary>A validator that reads the store, through the transaction its caller writes in.</summary>
public interface IValidatorContext
{
    IRawRelationalTransaction? RelationalTransaction { get; set; }
}

using System;
using Octopus.Variables;

namespace Octopus.Core.Model.Variables;

/// <summary>The variable types the server knows, and the type of the value each holds.</summary>
public interface IVariableTypeRegistry
{
    /// <summary>Null for a type it does not know (a step package's own variable type).</summary>
    Type? GetDocumentType(VariableType variableType);
}

using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using System;
using Octopus.Variables;

namespace Octopus.Core.Model.Variables;

/// <summary>The variable types the server knows, and the kind of document a value of each names.</summary>
public interface IVariableTypeRegistry
{
    /// <summary>Null for a type whose value is plain text (or a type it does not know, such as a step package's own).</summary>
    /// <summary>Null for a type it does not know (a step package's own variable type).</summary>
    DocumentType? GetDocumentType(VariableType variableType);
}

/*
 * Maps variable types to the kind of document their value names, through a fixed table of three
 * entries; every other type yields null.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Variables;

namespace Octopus.Core.Model.Variables;

public class VariableTypeRegistry : IVariableTypeRegistry
{
    /// <summary>The variable types whose values are the ids of documents; plain values have none.</summary>
    static readonly Dictionary<VariableType, DocumentType> DocumentTypes = new()
    {
        [VariableType.Certificate] = DocumentType.Certificate,
        [VariableType.WorkerPool] = DocumentType.WorkerPool,
        [VariableType.GenericOidcAccount] = DocumentType.Account
    };

    /// <summary>
    /// TryGetValue makes an unmapped type, such as a step package's own, give null instead of
    /// throwing.
    /// </summary>
    public DocumentType? GetDocumentType(VariableType variableType) => DocumentTypes.TryGetValue(variableType, out var documentType) ? documentType : null;
}

using System;
using System.Collections.Generic;
using Octopus.Core.Model.WorkerPools;
using Octopus.Variables;

namespace Octopus.Core.Model.Variables;

public class VariableTypeRegistry : IVariableTypeRegistry
{
    static readonly Dictionary<VariableType, Type> DocumentTypes = new()
    {
        [VariableType.String] = typeof(string),
        [VariableType.Sensitive] = typeof(string),
        [VariableType.WorkerPool] = typeof(WorkerPool)
    };

    public Type? GetDocumentType(VariableType variableType) => DocumentTypes.GetValueOrDefault(variableType);
}

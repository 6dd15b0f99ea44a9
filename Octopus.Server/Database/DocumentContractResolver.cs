using System.Reflection;
using Newtonsoft.Json.Serialization;
using Octopus.Core.RelationalStorage;

namespace Octopus.Server.Database;

/// <summary>
/// The documents' contracts in the document file: private setters written, and a document with
/// several constructors and none marked is read back through the one with the most parameters that
/// all name its properties.
/// </summary>
class DocumentContractResolver : PrivateMemberContractResolver
{
    protected override JsonObjectContract CreateObjectContract(Type objectType)
    {
        var contract = base.CreateObjectContract(objectType);
        if (contract.DefaultCreator != null || contract.OverrideCreator != null || contract.CreatorParameters.Count > 0)
            return contract;
        var constructor = objectType.GetConstructors()
            .Where(c => c.GetParameters().All(p => contract.Properties.GetClosestMatchProperty(p.Name!) != null))
            .MaxBy(c => c.GetParameters().Length);
        if (constructor != null)
        {
            contract.OverrideCreator = args => constructor.Invoke(args);
            foreach (var parameter in CreateConstructorParameters(constructor, contract.Properties))
                contract.CreatorParameters.Add(parameter);
        }
        return contract;
    }
}

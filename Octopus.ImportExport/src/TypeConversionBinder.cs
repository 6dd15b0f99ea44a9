/*
 * Lets Newtonsoft.Json deserialize a type name recorded in JSON as a different type, by mapping an
 * assembly and type name pair to a registered replacement. Names with no mapping fall back to the
 * default binder.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;

namespace Octopus.ImportExport;

public class TypeConversionBinder : DefaultSerializationBinder
{
    readonly Dictionary<string, Type> registeredConversion = new();

    public override Type BindToType(string assemblyName, string typeName)
    {
        if (!registeredConversion.ContainsKey(UniqueName(assemblyName, typeName)))
        {
            return base.BindToType(assemblyName, typeName);
        }

        return registeredConversion[UniqueName(assemblyName, typeName)];
    }

    /// <summary>
    /// Dictionary.Add throws if the same assembly and type pair is registered twice.
    /// </summary>
    public void RegisterTypeConversion(string originalAssemblyName, string originalTypeName, Type newType)
    {
        registeredConversion.Add(UniqueName(originalAssemblyName, originalTypeName), newType);
    }

    static string UniqueName(string assemblyName, string typeName)
    {
        // For example, ("Asm", "Ns.Type") gives the key "Asm~Ns.Type".
        return $"{assemblyName}~{typeName}";
    }

    /// <summary>
    /// One shared instance, so registrations made through it apply to every serializer that uses
    /// Instance.
    /// </summary>
    internal static readonly TypeConversionBinder Instance = new();
}

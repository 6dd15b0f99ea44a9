/*
 * TypeConversionBinder is a serialization binder that redirects registered assembly-and-type name
 * pairs to a replacement type. Unregistered names fall back to the default Newtonsoft resolution.
 * Conversions must be registered before deserializing data that uses the old names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using Octopus.Migrator.Core.Util;

namespace Octopus.Migrator.Core
{
    public class TypeConversionBinder : DefaultSerializationBinder
    {
        readonly Dictionary<string, Type> registeredConversion = new Dictionary<string, Type>();
        internal static readonly TypeConversionBinder Instance = new TypeConversionBinder();

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Lookup is exact and case-sensitive on both names. A null assembly name joins as
            // empty, so ("Asm", "Ns.T") becomes "Asm~Ns.T".
            if (!registeredConversion.ContainsKey(UniqueName(assemblyName, typeName)))
            {
                return base.BindToType(assemblyName, typeName);
            }

            return registeredConversion[UniqueName(assemblyName, typeName)];
        }

        public void RegisterTypeConversion(string originalAssemblyName, string originalTypeName, Type newType)
        {
            // Dictionary.Add throws ArgumentException if the same pair is registered twice.
            registeredConversion.Add(UniqueName(originalAssemblyName, originalTypeName), newType);
        }

        static string UniqueName(string assemblyName, string typeName)
        {
            return assemblyName + "~" + typeName;
        }
    }
}

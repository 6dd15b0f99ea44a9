/*
 * A YAML type converter for StringDictionary that writes a block mapping with plain keys and
 * double-quoted values. Reading is not supported and returns null.
 */
using System;
using Octopus.Server.Extensibility.HostServices.Infrastructure;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.TypeConverters;

/// <summary>
/// Write dictionary keys as-is and dictionary values as double-quoted strings.
/// </summary>
class BoolObjectConverter : IYamlTypeConverter
{
    public bool Accepts(Type type)
    {
        return typeof(StringDictionary) == type;
    }

    public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
    {
        return null;
    }

    public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
    {
        // The mapping start and end are emitted even for a null dictionary, which then produces an
        // empty mapping.
        emitter.Emit(new MappingStart(null, null, false, MappingStyle.Block));
        ((StringDictionary)value)?.ForEach(pair =>
        {
            emitter.Emit(new Scalar(null, pair.Key));
            // Both implicit flags are set, so no tag is written beside the quoted value.
            emitter.Emit(new Scalar(null, null, pair.Value, ScalarStyle.DoubleQuoted, true, true));
        });
        emitter.Emit(new MappingEnd());
    }
}

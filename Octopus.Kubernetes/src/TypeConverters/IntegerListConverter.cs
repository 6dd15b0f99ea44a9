/*
 * A YAML converter for IntegerList that writes its items as a flow sequence of plain scalars, such
 * as [80, 443]. Reading is not handled and yields null.
 */
using System;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.TypeConverters
{
    /// <summary>
    /// Write numbers without quotes, but not replace variable expressions.
    /// </summary>
    class IntegerListConverter : IYamlTypeConverter
    {
        public bool Accepts(Type type)
        {
            return typeof(IntegerList) == type;
        }

        public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
        {
            return null;
        }

        public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
        {
            emitter.Emit(new SequenceStart(null, null, false, SequenceStyle.Flow));
            ((IntegerList)value)?.ForEach(number =>
            {
                // Each item is tagged !!int, with both implicit flags off so the tag need not be
                // left implicit. Items are written as their text without being checked as numbers.
                emitter.Emit(new Scalar(null, "!!int", number, ScalarStyle.Plain, false, false));
            });
            emitter.Emit(new SequenceEnd());
        }
    }
}

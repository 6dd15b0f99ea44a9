using System;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.TypeConverters
{
    /// <summary>
    /// This type converter writes all strings as yaml flow style but does not
    /// replace OctostacheNotation variables during serialization.
    /// </summary>
    class QuoteAllStringsTypeConverter: IYamlTypeConverter
    {
        public bool Accepts(Type type)
        {
            return typeof(string) == type;
        }

        public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
        {
            return null;
        }

        /// <summary>
        /// Double quoting keeps values such as "true" or "08" from being read back as booleans or
        /// numbers.
        /// </summary>
        public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
        {
            // A null value becomes a double-quoted scalar with a null value, not the YAML null
            // keyword.
            emitter.Emit(new Scalar(null, null, value?.ToString(), ScalarStyle.DoubleQuoted, true, true));
        }
    }
}

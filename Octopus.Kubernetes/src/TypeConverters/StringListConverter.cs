/*
 * Defines StringList, a list of strings that treats a null source collection as empty. Also
 * defines a YAML converter that writes it as a block sequence of double-quoted scalars. The
 * converter accepts only the exact StringList type, and reading returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.TypeConverters
{
    /// <summary>
    /// Write strings with double quotes, and without replacing OctostacheNotations
    /// </summary>
    class StringList: List<string>
    {
        public StringList()
        {
        }

        public StringList(IEnumerable<string> collection) : base(collection ?? Enumerable.Empty<string>())
        {
        }
    }
    
    class StringListConverter : IYamlTypeConverter
    {
        public bool Accepts(Type type)
        {
            return typeof(StringList) == type;
        }

        public object ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
        {
            return null;
        }

        public void WriteYaml(IEmitter emitter, object value, Type type, ObjectSerializer serializer)
        {
            // Start and end are emitted even for a null list, which then produces an empty
            // sequence.
            emitter.Emit(new SequenceStart(null, null, false, SequenceStyle.Block));
            ((StringList)value)?.ForEach(number =>
            {
                // Every item is double-quoted, so values such as true or 8080 stay strings when
                // the YAML is read back.
                emitter.Emit(new Scalar(null, null, number, ScalarStyle.DoubleQuoted, true, true));
            });
            emitter.Emit(new SequenceEnd());
        }
    }
}

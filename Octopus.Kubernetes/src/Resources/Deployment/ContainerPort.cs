/*
 * Models one container port entered as key/value/option JSON, mapping key to Name, value to
 * ContainerPortValue and option to Protocol. Each getter passes its stored string through
 * GetTrimmedOrNullField, and YAML writes the port as containerPort.
 */
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class ContainerPort
    {
        private string containerPortValue;
        private string name;
        private string protocol;

        [JsonProperty(PropertyName = "key")]
        public string Name
        {
            get => name.GetTrimmedOrNullField();
            set => name = value;
        }

        [JsonProperty(PropertyName = "value")]
        [YamlMember(ScalarStyle = ScalarStyle.Plain, Alias = "containerPort")]
        public string ContainerPortValue
        {
            get => containerPortValue.GetTrimmedOrNullField();
            set => containerPortValue = value;
        }

        /// <summary>
        /// False when the port is null; otherwise IsEmptyVariableOrNumber decides, with 1 and 65535
        /// as its bounds.
        /// </summary>
        [YamlIgnore]
        public bool ContainerPortValueValid => ContainerPortValue != null && ContainerPortValue.IsEmptyVariableOrNumber(1, 65535);

        [JsonProperty(PropertyName = "option")]
        public string Protocol
        {
            get => protocol.GetTrimmedOrNullField();
            set => protocol = value;
        }
    }
}

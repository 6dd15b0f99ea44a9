/*
 * Gives an ingress backend flat ServiceName and ServicePort properties that proxy the nested
 * Service object, which is what gets serialized. Setting either property creates Service first
 * when it is null, even when the value being set is null.
 */
using Octopus.Kubernetes.Util;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    class IngressBackend : IHasValue
    {
        public IngressServiceBackend Service { get; set; }

        [YamlDotNet.Serialization.YamlIgnore]
        public string ServiceName
        {
            get => Service?.Name;
            set
            {
                Service ??= new IngressServiceBackend();
                Service!.Name = value;
            }
        }

        [YamlDotNet.Serialization.YamlIgnore]
        public bool ServiceNameValid => ServiceName.IsVariableOrRegex(ResourceValidation.Dns1123SubDomainRegex);

        [YamlDotNet.Serialization.YamlIgnore]
        public string ServicePort
        {
            get => Service?.ServicePort;
            set
            {
                // IngressServiceBackend.ServicePort decides whether the value is stored as a port
                // number or a port name.
                Service ??= new IngressServiceBackend();
                Service!.ServicePort = value;
            }
        }

        [YamlDotNet.Serialization.YamlIgnore]
        public bool ServicePortValid => ServicePort != null && ServicePort.IsEmptyVariableNameOrNumber(1, 65535);
        public bool HasValues() => ServiceName != null || ServicePort != null;
    }
}

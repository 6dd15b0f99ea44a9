/*
 * Models the service backend of an ingress path: a service name plus a port given either by number
 * or by name, with validation checks for the form.
 */
using Octopus.Kubernetes.Util;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    class IngressServiceBackend : IHasValue
    {
        string serviceName;

        public string Name
        {
            get => serviceName.GetTrimmedOrNullField();
            set => serviceName = value;
        }

        [YamlDotNet.Serialization.YamlIgnore]
        public bool NameValid => Name.IsVariableOrRegex(ResourceValidation.Dns1123SubDomainRegex);

        public IngressServiceBackendPort Port { get; set; }

        [YamlDotNet.Serialization.YamlIgnore]
        public string ServicePort
        {
            // Reads the number when it validates and falls back to the name otherwise.
            get => Port?.NumberValid == true ? Port?.Number : Port?.Name;
            set
            {
                // The existing Port is reused when present. A value that IsEmptyOrNumber accepts
                // in the range 1 to 65535 is stored as Number, and anything else as Name.
                Port = Port ?? new IngressServiceBackendPort();

                if (value.IsEmptyOrNumber(1, 65535))
                    Port.Number = value;
                else
                    Port.Name = value;
            }
        }

        /// <summary>
        /// Valid when the number validates, or when a non-null name passes NameValid; a missing
        /// Port is invalid.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public bool ServicePortValid => Port != null && (Port.NumberValid || (Port.Name != null && Port.NameValid));
        public bool HasValues() => Name != null || ServicePort != null;
    }
}

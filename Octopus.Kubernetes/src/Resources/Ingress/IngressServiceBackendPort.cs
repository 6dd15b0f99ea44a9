// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    /// <summary>
    /// Port of a service backend, serialized as name and number fields that are stored raw and read
    /// back through GetTrimmedOrNullField.
    /// </summary>
    class IngressServiceBackendPort : IHasValue
    {
        private string portName;
        private string portNumber;

        public string Name
        {
            get => portName.GetTrimmedOrNullField();
            set => portName = value;
        }

        [YamlDotNet.Serialization.YamlIgnore]
        public bool NameValid => Name.IsEmptyVariableOrName();

        public string Number
        {
            get => portNumber.GetTrimmedOrNullField();
            set => portNumber = value;
        }

        /// <summary>
        /// The null check runs first, so IsEmptyOrNumber is only reached with a number present; the
        /// accepted range is 1 to 65535.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public bool NumberValid => Number != null && Number.IsEmptyOrNumber(1, 65535);
        public bool HasValues() => Name != null || Number != null;
    }
}

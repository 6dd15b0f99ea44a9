/*
 * Carries a volume's ConfigMap name, default mode and key-to-path items; only the name is read
 * through GetTrimmedField, while DefaultMode and Items are returned as stored.
 */
using System.Collections.Generic;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class ConfigMapVolumeSource
    {
        private string name;

        public string Name
        {
            get => name.GetTrimmedField();
            set => name = value;
        }

        public string DefaultMode { get; set; }

        public IEnumerable<KeyPath> Items { get; set; }
    }
}

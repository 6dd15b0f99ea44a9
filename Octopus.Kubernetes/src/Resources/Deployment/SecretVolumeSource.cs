/*
 * Describes a secret mounted as a volume, filled by Volume.Secret from its reference name, items
 * and default mode; only SecretName passes through trimming.
 */
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class SecretVolumeSource
{
    private string secretName;
    public string SecretName { get => secretName.GetTrimmedField(); set => secretName = value; }
    public string DefaultMode { get; set; }
    public IEnumerable<KeyPath> Items { get; set; }
}

/*
 * Turns one pod volume, described by a type string and a set of loose inputs, into its Kubernetes
 * form. Type is compared with the constants to pick a source: each source property builds a new
 * object only for its own type and is null otherwise, so at most one appears. The inputs feeding
 * the sources are all YamlIgnore, so only Name and the chosen source are written. ReferenceName
 * resolves what a config map, secret or claim points at, while RawObject parses raw YAML for the
 * RawYaml type.
 */
using Octopus.Kubernetes.Util;
using System;
using System.Collections.Generic;
using Octostache;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment;

internal class Volume
{
    public const string RawYamlVolumeType = "RawYaml";
    public const string HostPathVolumeType = "HostPath";
    public const string EmptyDirVolumeType = "EmptyDir";
    public const string PersistentVolumeClaimVolumeType = "PersistentVolumeClaim";
    public const string ConfigMapVolumeType = "ConfigMap";
    public const string SecretVolumeType = "Secret";
    public const string GitRepoVolumeType = "GitRepo";
    public const string LinkedResource = "LinkedResource";
    public const string CustomResource = "CustomResource";

    private string name;
    private string referenceName;
    private string referenceNameType;
    public string Name { get => name.GetTrimmedOrNullField(); set => name = value; }
    [YamlIgnore]
    public string DefaultMode { get; set; }

    [YamlIgnore]
    public bool NameValid => Name != null && Name.IsVariableOrRegex(ResourceValidation.NameRegex);

    [YamlIgnore]
    public string ReferenceName
    {
        get
        {
            // A linked config map or secret resolves to a fixed variable expression for the
            // computed name instead of the stored text; other types, and any type under
            // CustomResource, use the stored text.
            if (ReferenceNameType == LinkedResource)
            {
                if (Type == ConfigMapVolumeType) return "#{Octopus.Action.KubernetesContainers.ComputedConfigMapName}";
                if (Type == SecretVolumeType) return "#{Octopus.Action.KubernetesContainers.ComputedSecretName}";
            }

            return referenceName.GetTrimmedField();
        }
        set => referenceName = value;
    }

    /// <summary>
    /// An unset value falls back to CustomResource, so ReferenceName uses the stored name unless
    /// LinkedResource is chosen.
    /// </summary>
    [YamlIgnore]
    public string ReferenceNameType { get => referenceNameType.GetTrimmedOrNullField() ?? CustomResource; set => referenceNameType = value; }
    [YamlIgnore]
    public string Type { get; set; }
    [YamlIgnore]
    public IEnumerable<KeyPath> Items { get; set; }
    [YamlIgnore]
    public string EmptyDirMedium { get; set; }
    [YamlIgnore]
    public string HostPathPath { get; set; }
    [YamlIgnore]
    public string HostPathType { get; set; }
    [YamlIgnore]
    public string Repository { get; set; }
    [YamlIgnore]
    public string Revision { get; set; }
    [YamlIgnore]
    public string RawYaml { get; set; }

    [YamlIgnore]
    public Dictionary<string, object> RawObject
    {
        get
        {
            // Returns null for every type but RawYaml and for blank text.
            if (Type != RawYamlVolumeType) return null;
            if (string.IsNullOrWhiteSpace(RawYaml)) return null;

            //running deserialisation to an object (in addition to just json-serializing it) allows us to merge in defaults.
            if (RawYaml.Contains("#{"))
                return new Dictionary<string, object>
                {
                    {"name", Name}
                };

            try
            {
                // Text containing "#{" is returned above as its name alone, unparsed. Other text
                // is parsed again on every read, and the name key is overwritten so the volume's
                // own Name wins over any name in the YAML.
                var deserializedRawYamlIntoConfig = new DeserializerBuilder().Build().Deserialize<Dictionary<string, object>>(RawYaml);
                deserializedRawYamlIntoConfig["name"] = Name;

                return deserializedRawYamlIntoConfig;
            }
            catch (Exception e)
            {
                var exceptionMessage = "An exception was thrown while parsing the raw YAML volume configuration.\n"
                                       + "Please ensure that the YAML is valid.\n"
                                       + $"The YAML is:\n{RawYaml}";
                // Any parse failure is rethrown with the raw YAML in the message and the original
                // exception kept as the inner one.
                throw new Exception(exceptionMessage, e);
            }
        }
    }

    /// <summary>
    /// These comparisons are exact and case-sensitive, so a type such as "configmap" yields no
    /// source at all.
    /// </summary>
    public ConfigMapVolumeSource ConfigMap => Type == ConfigMapVolumeType ? new ConfigMapVolumeSource {Name = ReferenceName, Items = Items, DefaultMode = DefaultMode} : null;

    public SecretVolumeSource Secret => Type == SecretVolumeType ? new SecretVolumeSource {SecretName = ReferenceName, Items = Items, DefaultMode = DefaultMode} : null;

    public PersistentVolumeClaimVolumeSource PersistentVolumeClaim => Type == PersistentVolumeClaimVolumeType ? new PersistentVolumeClaimVolumeSource {ClaimName = ReferenceName} : null;

    public EmptyDirVolumeSource EmptyDir => Type == EmptyDirVolumeType ? new EmptyDirVolumeSource {Medium = EmptyDirMedium} : null;

    public HostPathVolumeSource HostPath => Type == HostPathVolumeType ? new HostPathVolumeSource {Path = HostPathPath, Type = HostPathType} : null;

    public GitRepoVolumeSource GitRepo => Type == GitRepoVolumeType ? new GitRepoVolumeSource {Repository = Repository, Revision = Revision} : null;
}

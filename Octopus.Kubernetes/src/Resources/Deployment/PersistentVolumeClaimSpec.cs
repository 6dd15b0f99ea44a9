/*
 * Describes a persistent volume claim spec whose string fields pass through helpers and whose
 * YAML-ignored properties validate those fields. Nested objects are hidden when they report no
 * values. HasValues combines all six getters, so an empty data source or resources block does not
 * make the spec count as set.
 */
using Octopus.Kubernetes.Util;
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PersistentVolumeClaimSpec : IHasValue
    {
        IEnumerable<string>? accessModes;

        public IEnumerable<string>? AccessModes
        {
            get => accessModes.NullTrimmedCollectionWithWhitespace();
            set => accessModes = value;
        }

        /// <summary>
        /// The "?? false" makes a missing access mode list invalid; otherwise every entry must be a
        /// variable or one of the three modes, compared without regard to case.
        /// </summary>
        [YamlIgnore]
        public bool AccessModesValid =>
            AccessModes?.All(a => a.IsVariableOrCaseInsensitiveFixedOption("ReadWriteOnce", "ReadWriteMany", "ReadOnlyMany")) ?? false;

        string? storageClassName;

        public string? StorageClassName
        {
            get => storageClassName.GetTrimmedOrNullField();
            set => storageClassName = value;
        }

        /// <summary>
        /// The storage class name is checked against the DNS-1123 subdomain pattern from
        /// ResourceValidation through the shared helper.
        /// </summary>
        [YamlIgnore]
        public bool StorageClassNameValid => StorageClassName.IsEmptyVariableOrRegex(ResourceValidation.Dns1123SubDomainRegex);

        string? volumeMode;

        public string? VolumeMode
        {
            get => volumeMode.GetTrimmedOrNullField();
            set => volumeMode = value;
        }

        [YamlIgnore]
        public bool VolumeModeValid => VolumeMode.IsEmptyVariableOrCaseInsensitiveFixedOption("Block", "Filesystem");

        /// <summary>
        /// VolumeName goes through the same helper as the other strings but has no validity
        /// property, so any text is accepted.
        /// </summary>
        string? volumeName;

        public string? VolumeName
        {
            get => volumeName.GetTrimmedOrNullField();
            set => volumeName = value;
        }

        TypedLocalObjectReference? dataSource;

        public TypedLocalObjectReference? DataSource
        {
            get => dataSource?.HasValues() is null or false ? null : dataSource;
            set => dataSource = value;
        }

        ResourceRequirements? resources;

        public ResourceRequirements? Resources
        {
            get => resources?.HasValues() is null or false ? null : resources;
            set => resources = value;
        }

        public bool HasValues() => AccessModes is not null || StorageClassName is not null || VolumeMode is not null || VolumeName is not null ||
                                   DataSource is not null || Resources is not null;
    }
}

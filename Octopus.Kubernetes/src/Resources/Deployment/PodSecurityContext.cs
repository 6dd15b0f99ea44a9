/*
 * Describes a pod security context. Numeric and boolean settings are held as strings and written
 * to YAML as plain scalars, each with a YAML-ignored validity check. Supplemental groups arrive as
 * one comma-separated string that is split into a list for output. Nested SELinux options and
 * sysctls are hidden when empty.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using ScalarStyle = YamlDotNet.Core.ScalarStyle;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodSecurityContext : IHasValue
    {
        string? fsGroup;

        /// <summary>
        /// Plain style writes the value unquoted, so a number such as 1000 is not emitted as a
        /// quoted string.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? FsGroup
        {
            get => fsGroup.GetTrimmedOrNullField();
            set => fsGroup = value;
        }

        [YamlIgnore]
        public bool FsGroupValid => FsGroup.IsEmptyVariableOrNumber();

        string? runAsGroup;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? RunAsGroup
        {
            get => runAsGroup.GetTrimmedOrNullField();
            set => runAsGroup = value;
        }

        [YamlIgnore]
        public bool RunAsGroupValid => RunAsGroup.IsEmptyVariableOrNumber();

        string? runAsUser;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? RunAsUser
        {
            get => runAsUser.GetTrimmedOrNullField();
            set => runAsUser = value;
        }

        [YamlIgnore]
        public bool RunAsUserValid => RunAsUser.IsEmptyVariableOrNumber();

        string? runAsNonRoot;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? RunAsNonRoot
        {
            get => runAsNonRoot.GetTrimmedOrNullField();
            set => runAsNonRoot = value;
        }

        [YamlIgnore]
        public bool RunAsNonRootValid => RunAsNonRoot.IsEmptyVariableOrBool();

        string? supplementalGroupsList;

        /// <summary>
        /// Raw comma-separated text kept out of YAML; SupplementalGroups is what gets written.
        /// </summary>
        [YamlIgnore]
        public string SupplementalGroupsList
        {
            get => supplementalGroupsList.GetTrimmedOrEmptyField();
            set => supplementalGroupsList = value;
        }

        /// <summary>
        /// Splits on commas, trims each piece and drops blanks, so " 1000, ,2000" gives 1000 and
        /// 2000, and an empty string gives an empty list.
        /// </summary>
        public IntegerList SupplementalGroups =>
            SupplementalGroupsList
                .Split(',')
                .Select(group => group.Trim())
                .Where(group => !string.IsNullOrWhiteSpace(group))
                .Map(collection => new IntegerList(collection));

        /// <summary>
        /// All over an empty list is true, so having no groups counts as valid.
        /// </summary>
        [YamlIgnore]
        public bool SupplementalGroupsValid => SupplementalGroups.All(group => group.IsEmptyVariableOrNumber());

        SELinuxOptions? seLinuxOptions;

        public SELinuxOptions? SeLinuxOptions
        {
            get => seLinuxOptions?.HasValues() ?? false ? seLinuxOptions : null;
            set => seLinuxOptions = value;
        }

        IEnumerable<Sysctl>? sysctls;

        public IEnumerable<Sysctl>? Sysctls
        {
            get => sysctls.NullCollectionWithNoValues();
            set => sysctls = value;
        }

        /// <summary>
        /// Supplemental groups do not enter this check, so a context with only those set reports no
        /// values.
        /// </summary>
        public bool HasValues() => !string.IsNullOrWhiteSpace(FsGroup) || !string.IsNullOrWhiteSpace(RunAsGroup) || !string.IsNullOrWhiteSpace(RunAsUser) ||
            !string.IsNullOrWhiteSpace(RunAsNonRoot) || (SeLinuxOptions?.HasValues() ?? false) || Sysctls is not null;
    }
}

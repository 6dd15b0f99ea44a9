/*
 * Holds a DaemonSet update strategy whose getters hide empty parts. Type is read through
 * GetTrimmedOrNullField, RollingUpdate is null unless its own HasValues is true, and HasValues
 * needs either one to be non-null.
 */
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class DaemonSetUpdateStrategy : IHasValue
    {
        private string type;
        private RollingUpdateDaemonSet rollingUpdate;

        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string Type
        {
            get => type.GetTrimmedOrNullField();
            set => type = value;
        }

        public RollingUpdateDaemonSet RollingUpdate
        {
            get => rollingUpdate?.HasValues() != true ? null : rollingUpdate;
            set => rollingUpdate = value;
        }

        public bool HasValues() => Type != null || RollingUpdate != null;
    }
}

/*
 * Holds a rollout type and optional rolling-update limits. The object counts as set when either
 * part has content.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    class DeploymentStrategy : IHasValue
    {
        private string? type;
        private RollingUpdateDeployment? rollingUpdateDeployment;

        /// <summary>
        /// Valid options are RollingUpdate or Recreate
        /// </summary>
        public string? Type
        {
            get => type.GetTrimmedOrNullField();
            set => type = value;
        }

        public RollingUpdateDeployment? RollingUpdate
        {
            // An attached rolling-update object with no values reads as null, matching how the
            // outer Strategy getter treats an empty strategy.
            get => (rollingUpdateDeployment?.HasValues() ?? false) ? rollingUpdateDeployment : null;
            set => rollingUpdateDeployment = value;
        }

        public bool HasValues()
        {
            // Reads the backing field directly, but the result matches reading RollingUpdate
            // because that getter returns null exactly when HasValues is false.
            return Type != null || rollingUpdateDeployment?.HasValues() == true;
        }
    }
}

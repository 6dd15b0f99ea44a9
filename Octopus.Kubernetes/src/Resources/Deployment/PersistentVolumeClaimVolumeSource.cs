/*
 * Holds a claim name read through GetTrimmedField; unlike most sibling types it has no HasValues
 * check.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    class PersistentVolumeClaimVolumeSource
    {
        string? claimName;

        public string? ClaimName
        {
            get => claimName.GetTrimmedField();
            set => claimName = value;
        }
    }
}

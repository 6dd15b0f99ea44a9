/*
 * Holds a single readiness condition type, read through GetTrimmedOrNullField; it has no HasValues
 * check.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodReadinessGate
    {
        string? conditionType;

        public string? ConditionType
        {
            get => conditionType.GetTrimmedOrNullField();
            set => conditionType = value;
        }
    }
}

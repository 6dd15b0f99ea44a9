/*
 * Pairs resource limits and requests; each getter returns null for a missing or empty details
 * object, so HasValues is true only when one of them holds data.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    class ResourceRequirements : IHasValue
    {
        ResourceRequirementsDetails? limits;

        public ResourceRequirementsDetails? Limits
        {
            get => limits?.HasValues() is null or false ? null : limits;
            set => limits = value;
        }

        ResourceRequirementsDetails? requests;

        public ResourceRequirementsDetails? Requests
        {
            get => requests?.HasValues() is null or false ? null : requests;
            set => requests = value;
        }

        public bool HasValues() => Limits is not null || Requests is not null;
    }
}

/*
 * Pairs an Ingress with a Service; both are assigned once in the constructor and cannot be changed
 * afterwards.
 */
using Octopus.Kubernetes.Resources.Ingress;
using Octopus.Kubernetes.Resources.Service;

namespace Octopus.Kubernetes
{
    internal class IngressServicePair
    {
        public IngressServicePair(Ingress ingress, Service service)
        {
            Ingress = ingress;
            Service = service;
        }

        public Ingress Ingress { get; }
        public Service Service { get; }
    }
}

/*
 * Holds the HTTP path entries for one ingress rule, or null.
 */
using System.Collections.Generic;

namespace Octopus.Kubernetes.Resources.Ingress;

internal class HTTPIngressRuleValue
{
    public IEnumerable<HTTPIngressPath>? Paths { get; set; }
}

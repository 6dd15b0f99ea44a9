/*
 * Holds the ingress spec: class name, TLS blocks, rules and default backend. IngressClassName goes
 * through GetTrimmedOrNullField when set, and rules go through NullCollectionWithNull when read.
 * DefaultBackend reads as null unless its HasValues is true, which drops an empty backend from the
 * output.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    class IngressSpec
    {
        IEnumerable<IngressRule>? rules;
        IngressBackend? backend;
        string? ingressClassName;

        public string? IngressClassName
        {
            get => ingressClassName;
            set => ingressClassName = value.GetTrimmedOrNullField();
        }

        public IEnumerable<IngressTls>? Tls { get; set; }

        public IEnumerable<IngressRule>? Rules
        {
            get => rules.NullCollectionWithNull();
            set => rules = value;
        }

        public IngressBackend? DefaultBackend
        {
            get => backend?.HasValues() == true ? backend : null;
            set => backend = value;
        }
    }
}

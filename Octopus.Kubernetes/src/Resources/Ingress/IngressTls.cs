using System.Collections.Generic;
using Octopus.Kubernetes.Util;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    /// <summary>
    /// TLS configuration a.k.a. the <c>tls</c> block of an ingress resource yaml file
    /// </summary>
    class IngressTls
    {
        public IngressTls(string? secretName, IEnumerable<string>? hosts)
        {
            SecretName = secretName;
            // A null host list becomes an empty list, so Hosts is never null after construction.
            Hosts = hosts ?? new List<string>();
        }

        /// <summary>
        /// Ingress TLS hosts
        /// </summary>
        public IEnumerable<string>? Hosts { get; private set; }

        /// <summary>
        /// The kubernetes secret where certificate and key are stored
        /// </summary>
        public string? SecretName { get; private set; }
    }

    /// <summary>
    /// A modified version of IngressTls, that is projection specific setting
    /// This is what you would get back if you GetJsonArray
    /// </summary>
    internal class IngressTlsCertificate
    {
        /// <summary>
        /// The name of the variable in octopus
        /// </summary>
        public string? CertificateVariableName { get; set; }

        /// <summary>
        /// The name of this secret, that exists in kubernetes
        /// </summary>
        public string? SecretName { get; set; }

        /// <summary>
        /// Gets the hosts for this certificate
        /// </summary>
        public IList<string> Hosts { get; set; }
    }
}

/*
 * Builds a networking.k8s.io/v1 Ingress from JSON text for annotations, rules and TLS entries,
 * plus project, environment and tenant ids. BuildIngress deserializes each JSON array, fills
 * metadata and spec, and returns null when HasValues finds neither metadata nor rules. TLS entries
 * become IngressTls blocks whose secret name comes from GetTlsSecretName, while the raw entries
 * stay in TlsCertificates outside the YAML. SetAllRulesToServiceName can then point every path
 * backend at a single service.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.Resources.Ingress;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Kubernetes.Util;
using Octopus.Server.Extensibility.HostServices.Infrastructure;
using YamlDotNet.Serialization;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    class Ingress: IHasValue
    {
        /// <summary>
        /// Metadata reads back as null unless ObjectMeta.HasValues is true, so an empty metadata
        /// block both drops from the output and fails Ingress.HasValues.
        /// </summary>
        ObjectMeta metadata;

        public string Kind => "Ingress";
        public string ApiVersion { get; set; } = "networking.k8s.io/v1";

        public ObjectMeta Metadata
        {
            get => metadata?.HasValues() == true ? metadata: null;
            set => metadata = value;
        }

        public IngressSpec Spec { get; set; }

        /// <summary>
        /// Gets the TLS certificates the ingress was built from, if present
        /// </summary>
        [YamlIgnore]
        public ICollection<IngressTlsCertificate> TlsCertificates { get; private set; }

        /// <summary>
        /// Each JSON argument passes through GetJsonArray before Json.NET deserializes it.
        /// Annotations become a dictionary from Key to Value, and ToDictionary throws
        /// ArgumentException on a repeated key. DefaultBackend is always assigned, but IngressSpec
        /// reads it back as null when it has neither name nor port. Tls is a lazy Select over
        /// tlsCerts, so each enumeration calls CreateIngressTls again. The result can be null
        /// despite the non-nullable return type.
        /// </summary>
        public static Ingress BuildIngress(string ingressName,
                                           string ingressClassName,
                                           string ingressAnnotations,
                                           string ingressRules,
                                           string ingressTls,
                                           Server.MessageContracts.Features.Projects.ProjectId projectId,
                                           Server.MessageContracts.Features.DeploymentEnvironments.DeploymentEnvironmentId environmentId,
                                           Server.MessageContracts.Features.Tenants.TenantId tenantId,
                                           string defaultPort,
                                           string defaultServiceName,
                                           StringDictionary? labels = null)
        {
            var tlsCerts = JsonConvert.DeserializeObject<List<IngressTlsCertificate>>(ingressTls.GetJsonArray());
            return new Ingress
                   {
                       Metadata = new ObjectMeta
                                  {
                                      Name = ingressName,
                                      Annotations = JsonConvert.DeserializeObject<IEnumerable<KeyValueOption>>(ingressAnnotations.GetJsonArray())
                                                               .ToDictionary(k => k.Key, v => v.Value)
                                                               .Map(dict => new StringDictionary(dict)),
                                      Labels = labels
                                  },
                       Spec = new IngressSpec
                              {
                                  IngressClassName = ingressClassName,
                                  Rules = JsonConvert.DeserializeObject<List<IngressRule>>(ingressRules.GetJsonArray()),
                                  DefaultBackend = new IngressBackend
                                                   {
                                                       ServicePort = defaultPort,
                                                       ServiceName = defaultServiceName
                                                   },
                                  Tls = tlsCerts.Select(certificate => CreateIngressTls(certificate,
                                                                                        projectId,
                                                                                        environmentId,
                                                                                        tenantId))
                              },
                       TlsCertificates = tlsCerts
                   }
                .Map(i => i.HasValues()
                         ? i
                         : null);
        }

        /// <summary>
        /// Walks every path of every rule, skipping null rules, missing Http blocks and null
        /// backends, and sets each backend's ServiceName, which creates the backend's Service when
        /// it is absent. Returns this so the call can be chained after BuildIngress.
        /// </summary>
        public Ingress SetAllRulesToServiceName(string serviceName)
        {
            Spec.Rules?
                .SelectMany(r => r?.Http?.Paths ?? Enumerable.Empty<HTTPIngressPath>())
                .Select(p => p?.Backend)
                .WhereNotNull()
                .ForEach(b => { b.ServiceName = serviceName; });
            return this;
        }

        /// <summary>
        /// TLS and the default backend are not considered, so an ingress with only those reads as
        /// empty and BuildIngress returns null for it.
        /// </summary>
        public bool HasValues() => Metadata != null || Spec?.Rules != null;

        /// <summary>
        /// IngressTls turns null hosts into an empty list.
        /// </summary>
        private static IngressTls CreateIngressTls(IngressTlsCertificate certificate,
                                                   Server.MessageContracts.Features.Projects.ProjectId projectId,
                                                   Server.MessageContracts.Features.DeploymentEnvironments.DeploymentEnvironmentId environmentId,
                                                   Server.MessageContracts.Features.Tenants.TenantId tenantId)
            => new(GetTlsSecretName(certificate, projectId, environmentId, tenantId),
                   certificate.Hosts.NullTrimmedCollectionWithWhitespace());

        /// <summary>
        /// A non-blank CertificateVariableName wins over SecretName. The name is wrapped in a
        /// variable expression with a ToLower filter, so MyCert becomes "#{MyCert | ToLower}", and
        /// KubernetesUtils.CertificateSecretName builds the secret name from that expression with
        /// the project, tenant and environment ids. Otherwise a non-blank SecretName is used as is;
        /// when both are blank, the TLS block gets a null secret name.
        /// </summary>
        private static string? GetTlsSecretName(IngressTlsCertificate certificate,
                                                Server.MessageContracts.Features.Projects.ProjectId projectId,
                                                Server.MessageContracts.Features.DeploymentEnvironments.DeploymentEnvironmentId environmentId,
                                                Server.MessageContracts.Features.Tenants.TenantId tenantId)
        {
            if (!string.IsNullOrWhiteSpace(certificate.CertificateVariableName))
                return KubernetesUtils.CertificateSecretName(projectId, tenantId, environmentId, $"#{{{certificate.CertificateVariableName} | ToLower}}");
            if (!string.IsNullOrWhiteSpace(certificate.SecretName))
                return certificate.SecretName;
            return null;
        }
    }
}

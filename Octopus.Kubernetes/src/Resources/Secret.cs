/*
 * Builds Kubernetes Secret objects of three kinds: generic, Docker registry config and TLS. Data
 * values are base64-encoded from UTF-8 text. ApiVersion and Kind are fixed, and Data and Type are
 * read through normalizing helpers. The TLS builder takes its certificate PEMs and its project,
 * tenant and environment ids from a variable dictionary. HasValues decides whether a secret has
 * both a name and at least one data entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Octopus.CoreUtilities;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.Resources.DockerConfig;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared;
using Octopus.Variables;

namespace Octopus.Kubernetes.Resources
{
    class Secret: IHasValue
    {
        private IDictionary<string, string> data;
        private string type;
        
        public string ApiVersion => "v1";
        public string Kind => "Secret";
        public IDictionary<string, string> Data {
            get => data.NullDictionaryWithWhitespace().EmptyNullDictionaryValues();
            set => data = value;
        }
        public ObjectMeta Metadata { get; set; }
        public string Type {
            get => type.GetTrimmedField();
            set => type = value;
        }

        /// <summary>
        /// Base64-encodes the UTF-8 bytes of each value, so "abc" becomes "YWJj". The result is
        /// mapped through HasValues, so a missing name or empty data yields null rather than a
        /// secret. A null data argument makes ToDictionary throw.
        /// </summary>
        public static Secret BuildGenericSecret(string secretName, IDictionary<string, string> data, StringDictionary labels = null)
        {
            return new Secret
            {
                Metadata = new ObjectMeta
                {
                    Name = secretName,
                    Labels = labels
                },
                Data = data.ToDictionary(kvp => kvp.Key,
                    kvp => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(kvp.Value)))
            }.Map(s => s.HasValues() ? s : null);
        }
        
        /// <summary>
        /// The credentials go into a DockerConfig under Auths, keyed by registry. That config is
        /// serialized to JSON with Json.NET, UTF-8 encoded and base64-encoded, then stored under
        /// the .dockerconfigjson key. Unlike the generic builder, this one does not check HasValues
        /// before returning.
        /// </summary>
        public static Secret BuildDockerSecret(string registry, string username, string password, string secretName, StringDictionary labels = null)
        {
            return new Secret
            {
                Data = new Dictionary<string, string>
                {
                    {
                        ".dockerconfigjson",
                        new DockerConfig.DockerConfig
                        {
                            Auths = new Dictionary<string, ConfigAuthValue>
                            {
                                {
                                    registry,
                                    new ConfigAuthValue
                                    {
                                        Username = username,
                                        Password = password
                                    }
                                }
                            }
                        }
                        .Map(JsonConvert.SerializeObject)
                        .Map(s => s.Map(System.Text.Encoding.UTF8.GetBytes))
                        .Map(Convert.ToBase64String)
                    }
                },
                Metadata = new ObjectMeta
                {
                    Name = secretName,
                    Labels = labels
                },

                Type = "kubernetes.io/dockerconfigjson"
            };
        }
        
        /// <summary>
        /// Every lookup key is derived from the given variable name. The chain PEM defaults to
        /// empty when absent, and the variable's own value is lowercased.
        /// </summary>
        public static Secret BuildTlsCertificateSecret(string certificateVariableName, IImmutableVariableDictionary variables)
        {
            var certificateVariableValue = variables.Get(certificateVariableName)?.ToLower();
            var certificateName = variables.Get(KnownVariables.Certificate.Name(certificateVariableName));
            var certificatePem = variables.Get(KnownVariables.Certificate.CertificatePem(certificateVariableName));
            var privateKeyPem = variables.Get(KnownVariables.Certificate.PrivateKeyPem(certificateVariableName));
            var chainPem = variables.Get(KnownVariables.Certificate.ChainPem(certificateVariableName), string.Empty);

            // The private key is checked first, and its error names the certificate rather than
            // the variable.
            if (String.IsNullOrEmpty(privateKeyPem))
            {
                throw new Exception($"Certificate '{certificateName}' does not have a private-key. Certificates used for ingress TLS must have a private-key.");
            }
                
            if (string.IsNullOrEmpty(certificatePem))
                throw new Exception($"Expected {certificateVariableName} to not be null");
            
            // The lowercased variable value must be present because it becomes part of the secret
            // name below.
            if (string.IsNullOrEmpty(certificateVariableValue))
                throw new Exception($"Expected {certificateVariableName} to not be null");
            
            return new Secret
            {
                Data = new Dictionary<string, string>()
                {
                    { "tls.crt", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(certificatePem.Trim() + "\n" + chainPem.Trim())) },
                    { "tls.key", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(privateKeyPem)) }
                },
                Metadata = new ObjectMeta
                {
                    Name = KubernetesUtils.CertificateSecretName(ImmutableVariableDictionaryExtensionMethods.GetOrThrow(variables, KnownVariables.Project.Id).ToProjectId(), variables.Get(KnownVariables.Deployment.Tenant.Id).ToTenantId(), ImmutableVariableDictionaryExtensionMethods.GetOrThrow(variables, KnownVariables.Environment.Id).ToDeploymentEnvironmentId(), certificateVariableValue)
                },
                Type = "kubernetes.io/tls"
            };
        }
        
        /// <summary>
        /// Needs a metadata name and at least one data entry. Data is read through its normalizing
        /// getter, hence the null check before Any.
        /// </summary>
        public bool HasValues()
        {
            return Metadata?.Name != null && Data is not null && Data.Any();
        }
    }
}

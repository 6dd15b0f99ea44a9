/*
 * Lets a JSON converter for IKubernetesAuthentication choose which concrete class to create. It
 * gives the base converter a table from account-type names to the six authentication classes. It
 * also names AuthenticationType as the property that designates the subtype.
 */
using System.Collections.Generic;
using Octopus.Extensibility.Actions.Domain.Accounts;
using Octopus.Server.Extensibility.JsonConverters;

namespace Octopus.Kubernetes
{
    public class EndpointWithMultipleAuthenticationResolver : InheritedClassConverter<IKubernetesAuthentication>
    {
        // See the "InheritedClassConverter" for how the below methods are used to derive the inheritance.

        private static readonly IDictionary<string, System.Type> Mappings = new Dictionary<string, System.Type>()
        {
            {MultipleAccountType.KubernetesAzure.Name, typeof(KubernetesAzureAuthentication)},
            {MultipleAccountType.KubernetesAws.Name, typeof(KubernetesAwsAuthentication)},
            {MultipleAccountType.KubernetesCertificate.Name, typeof(KubernetesCertificateAuthentication)},
            {MultipleAccountType.KubernetesStandard.Name, typeof(KubernetesStandardAccountAuthentication)},
            {MultipleAccountType.KubernetesPodService.Name, typeof(KubernetesPodServiceAuthentication)},
            {MultipleAccountType.KubernetesGoogleCloud.Name, typeof(KubernetesGoogleCloudAuthentication)},
        };

        /// <summary>
        /// Returns the shared static table. A new authentication class needs an entry there, and a
        /// duplicate key would make the initializer throw when the type is first used.
        /// </summary>
        protected override IDictionary<string, System.Type> DerivedTypeMappings => Mappings;
        protected override string TypeDesignatingPropertyName => nameof(IKubernetesAuthentication.AuthenticationType);
    }
}

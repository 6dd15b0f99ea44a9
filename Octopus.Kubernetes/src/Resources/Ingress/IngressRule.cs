/*
 * Holds one ingress rule's host and HTTP paths, with host validation for the form. Host reads back
 * through GetTrimmedOrNullField. HostValid accepts whatever IsEmptyOrVariable accepts; otherwise
 * it checks hosts containing "*" against the wildcard regex and all other hosts against the plain
 * host regex.
 */
using Octopus.Kubernetes.Util;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Ingress
{
    class IngressRule
    {
        string? host;

        public string Host
        {
            get => host.GetTrimmedOrNullField();
            set => host = value;
        }

        [YamlDotNet.Serialization.YamlIgnore]
        public bool HostValid => Host.IsEmptyOrVariable()
                                 || (Host.Contains("*")
                                       ? ResourceValidation.HostRegexWildCard.IsMatch(Host)
                                       : ResourceValidation.HostRegex.IsMatch(Host));

        public HTTPIngressRuleValue Http { get; set; }
    }
}

using System.Text.RegularExpressions;

namespace Octopus.Kubernetes.Util
{
    /// <summary>
    /// The patterns that Kubernetes accepts for names, labels, hosts and quantities.
    /// </summary>
    static class ResourceValidation
    {
        /// <summary>A DNS-1123 label: lower case alphanumerics and '-', starting and ending alphanumeric.</summary>
        public static readonly Regex NameRegex = new(@"^[a-z0-9]([-a-z0-9]*[a-z0-9])?$");

        /// <summary>A DNS-1123 subdomain: DNS-1123 labels joined by '.'.</summary>
        public static readonly Regex Dns1123SubDomainRegex = new(@"^[a-z0-9]([-a-z0-9]*[a-z0-9])?(\.[a-z0-9]([-a-z0-9]*[a-z0-9])?)*$");

        /// <summary>A host name: a DNS-1123 subdomain.</summary>
        public static readonly Regex HostRegex = Dns1123SubDomainRegex;

        /// <summary>A wildcard host: "*." followed by a DNS-1123 subdomain.</summary>
        public static readonly Regex HostRegexWildCard = new(@"^\*\.[a-z0-9]([-a-z0-9]*[a-z0-9])?(\.[a-z0-9]([-a-z0-9]*[a-z0-9])?)*$");

        /// <summary>The name part of a label key: alphanumerics, '-', '_' and '.', starting and ending alphanumeric.</summary>
        public static readonly Regex LabelKeyRegex = new(@"^([A-Za-z0-9][-A-Za-z0-9_.]*)?[A-Za-z0-9]$");

        /// <summary>A label value: empty, or as a label key's name.</summary>
        public static readonly Regex LabelValueRegex = new(@"^(([A-Za-z0-9][-A-Za-z0-9_.]*)?[A-Za-z0-9])?$");

        /// <summary>A resource quantity such as "500m", "1.5", "128Mi" or "1e3".</summary>
        public static readonly Regex QuantityRegex = new(@"^([+-]?[0-9.]+)([eEinumkKMGTP]*[-+]?[0-9]*)$");

        /// <summary>Label key prefixes that Kubernetes keeps for itself.</summary>
        public static readonly string[] ReservedPrefixes = { "kubernetes.io", "k8s.io" };
    }
}

/*
 * Lets Kubernetes cloud templates be recognised without interpreting them. A template is accepted
 * only when the provider id is Kubernetes, compared ignoring case, and the injected format
 * identifier reports YAML. Parsing then yields empty metadata and an empty model, whatever the
 * template holds.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CloudTemplates;

namespace Octopus.Kubernetes
{
    class KubernetesCloudTemplateHandler : ICloudTemplateHandler
    {
        readonly IFormatIdentifier formatIdentifier;

        public KubernetesCloudTemplateHandler(IFormatIdentifier formatIdentifier)
        {
            this.formatIdentifier = formatIdentifier;
        }
        
        public bool CanHandleTemplate(string providerId, string template)
        {
            return "Kubernetes".Equals(providerId, StringComparison.OrdinalIgnoreCase) && formatIdentifier.IsYaml(template);
        }

        public Metadata ParseTypes(string template)
        {
            return new Metadata();
        }

        public object ParseModel(string template)
        {
            return new Dictionary<string, object>();
        }
    }
}

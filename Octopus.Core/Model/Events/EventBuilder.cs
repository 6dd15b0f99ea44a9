using System.Collections.Generic;
using System.Text;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Events
{
    /// <summary>
    /// Builds the text of an audit event piece by piece. A reference is text that stands for a
    /// document, such as a project name linked to its id; each referenced id also counts as a
    /// document the event relates to.
    /// </summary>
    public class EventBuilder
    {
        readonly StringBuilder message = new();
        readonly List<EventReference> references = new();
        readonly List<string> relatedDocumentIds = new();

        public EventBuilder(EventCategory category, SpaceId? spaceId)
        {
            Category = category;
            SpaceId = spaceId;
        }

        public EventCategory Category { get; }
        public SpaceId? SpaceId { get; }
        public DeploymentId? DeploymentId { get; private set; }
        public string Message => message.ToString();
        public IReadOnlyList<EventReference> References => references;
        public IReadOnlyList<string> RelatedDocumentIds => relatedDocumentIds;

        public EventBuilder Append(string text)
        {
            message.Append(text);
            return this;
        }

        public EventBuilder AppendReference(string text, object referencedDocumentId)
        {
            var id = referencedDocumentId.ToString()!;
            references.Add(new EventReference(id, message.Length, text.Length));
            message.Append(text);
            return AlsoRelatesTo(id);
        }

        public EventBuilder AlsoRelatesTo(string documentId)
        {
            if (!relatedDocumentIds.Contains(documentId))
                relatedDocumentIds.Add(documentId);
            return this;
        }

        public string? Details { get; private set; }

        public EventBuilder WithDetails(string details)
        {
            Details = details;
            return this;
        }

        public EventBuilder WithDeploymentId(DeploymentId deploymentId)
        {
            DeploymentId = deploymentId;
            return AlsoRelatesTo(deploymentId.Value);
        }
    }
}

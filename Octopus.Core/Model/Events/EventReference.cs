namespace Octopus.Core.Model.Events
{
    /// <summary>
    /// The span of an event's message that names a document.
    /// </summary>
    public record EventReference(string ReferencedDocumentId, int StartIndex, int Length);
}

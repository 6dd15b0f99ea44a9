namespace Octopus.Core.Model.Attachments;

/// <summary>Where an attachment of a document is kept in the attachment store.</summary>
public class AttachmentReference
{
    public string Key { get; set; } = "";
}

namespace Octopus.Core.Model.Artifacts;

/// <summary>The attachment store that keeps the attachments encrypted with the master key, in a folder of its own.</summary>
public interface IEncryptedAttachmentStore
{
    string RootDirectoryPath { get; }
}

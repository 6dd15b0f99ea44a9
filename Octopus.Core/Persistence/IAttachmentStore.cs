using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Shared.Util;

namespace Octopus.Core.Persistence;

/// <summary>Keeps the content of attachments (such as task artifacts) by key.</summary>
public interface IAttachmentStore
{
    Task Save(string key, Stream content, CancellationToken cancellationToken);
    Stream Get(string key);
    bool Exists(string key);
    /// <summary>Writes the content under the key, replacing any there; tells whether it was created or replaced.</summary>
    ReplaceStatus Put(string key, Stream content);
    void Delete(string key);
}

using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Persistence;

/// <summary>Keeps the content of attachments (such as task artifacts) by key.</summary>
public interface IAttachmentStore
{
    Task Save(string key, Stream content, CancellationToken cancellationToken);
    Stream Get(string key);
    bool Exists(string key);
    void Delete(string key);
}

// Stand-in for Halibut (a library not served here): a stream of data of known length whose content
// is written on demand to a destination stream.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Halibut;

public class DataStream(long length, Func<Stream, CancellationToken, Task> writer)
{
    public long Length { get; } = length;

    public static DataStream FromString(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        return new DataStream(bytes.Length, (destination, ct) => destination.WriteAsync(bytes, 0, bytes.Length, ct));
    }

    public Task WriteToAsync(Stream destination, CancellationToken cancellationToken) => writer(destination, cancellationToken);
}

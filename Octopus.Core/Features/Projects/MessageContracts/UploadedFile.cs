using System;
using System.IO;

namespace Octopus.Core.Features.Projects.MessageContracts;

/// <summary>A file sent with a command: its name, its length and its content.</summary>
public class UploadedFile(string filename, long length, Func<Stream> openStream)
{
    public string Filename { get; } = filename;
    public long Length { get; } = length;
    public Stream OpenStream() => openStream();
}

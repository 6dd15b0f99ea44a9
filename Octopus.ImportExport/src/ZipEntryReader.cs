/*
 * Reads one named entry from a zip stream as text, or returns null when no entry has that name.
 */
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;

namespace Octopus.ImportExport;

public class ZipEntryReader
{
    public string? ReadZipEntry(Stream zipStream, string entryName)
    {
        using var archive = ZipArchive.Open(zipStream);

        // Matches the entry's key exactly and case-sensitively, including any folder path inside
        // the zip.
        var zipEntry = archive.Entries.FirstOrDefault(e => e.Key == entryName);

        if (zipEntry is null)
        {
            return null;
        }

        using var archiveStream = new MemoryStream();
        zipEntry.WriteTo(archiveStream);
        // WriteTo leaves the position at the end, so without rewinding the reader would return an
        // empty string.
        archiveStream.Position = 0;

        using var streamReader = new StreamReader(archiveStream);
        return streamReader.ReadToEnd();
    }
}

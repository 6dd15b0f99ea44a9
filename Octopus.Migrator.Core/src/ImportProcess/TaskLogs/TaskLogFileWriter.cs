/*
 * Writes converted log lines to files under one output directory, keeping a single file open at a
 * time and switching whenever an incoming line names a different file. Files that already exist on
 * disk are never overwritten; their lines are counted as skipped instead of written. Created lines
 * and files are counted in the shared ImportResult. Disposing the writer flushes and closes
 * whatever file is still open.
 */
using System;
#nullable enable
using System.Collections.Generic;
using System.IO;
using Octopus.Shared;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.ImportProcess.TaskLogs;

public class TaskLogFileWriter : IDisposable
{
    readonly string outputDirectory;
    readonly IOctopusFileSystem fileSystem;
    readonly ImportResult result;
    readonly HashSet<string> filesWritten = new HashSet<string>();

    string? currentFileName;
    StreamWriter? currentStreamWriter;

    public TaskLogFileWriter(string outputDirectory, IOctopusFileSystem fileSystem, ImportResult result)
    {
        this.outputDirectory = outputDirectory;
        this.fileSystem = fileSystem;
        this.result = result;
        fileSystem.EnsureDirectoryExists(outputDirectory);
    }

    /// <summary>
    /// Lines must arrive grouped by file name. If a name comes back after a different file, the
    /// earlier file already exists, so OpenNew skips it and the later lines are not written.
    /// </summary>
    public void Write(TaskLogLine input)
    {
        if (input.FileName != currentFileName)
        {
            Flush();
            OpenNew(input.FileName);
        }

        if (currentStreamWriter == null)
        {
            result.Increment(ReplaceStatus.SkippedNoOverwrite, "TaskLog line");

            return;
        }

        result.Increment(ReplaceStatus.Created, "TaskLog line");
        currentStreamWriter.WriteLine(input.Entry);
    }

    void OpenNew(string fileName)
    {
        currentFileName = fileName;
        // Both paths are resolved first, so names like ../x.txt are caught. Appending the
        // separator stops a sibling such as /logs2 from passing the prefix test for /logs.
        var basePath = Path.GetFullPath(string.IsNullOrEmpty(outputDirectory) ? "." : outputDirectory);
        var filePath = Path.GetFullPath(Path.Combine(basePath, fileName));
        var baseWithSeparator = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
        if (!filePath.StartsWith(baseWithSeparator, StringComparison.Ordinal))
        {
            throw new ControlledFailureException("Task log file name '" + fileName + "' resolves outside the task log directory.");
        }

        if (File.Exists(filePath))
        {
            result.Increment(ReplaceStatus.SkippedNoOverwrite, "TaskLog file");

            return;
        }

        var fileStream = fileSystem.OpenFile(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
        currentStreamWriter = new StreamWriter(fileStream);
    }

    void Flush()
    {
        if (currentStreamWriter is null)
        {
            return;
        }

        currentStreamWriter.Flush();
        currentStreamWriter.Dispose();

        currentStreamWriter = null;

        // Counts each file name as created at most once per writer.
        if (filesWritten.Contains(currentFileName!))
        {
            return;
        }

        filesWritten.Add(currentFileName!);
        result.Increment(ReplaceStatus.Created, "TaskLog file");
    }

    public void Dispose()
    {
        Flush();
    }
}

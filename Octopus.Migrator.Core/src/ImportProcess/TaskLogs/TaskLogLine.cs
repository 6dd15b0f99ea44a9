/*
 * Pairs a task log entry with the file name it came from; ToString gives a compact form for
 * logging.
 */
namespace Octopus.Migrator.Core.ImportProcess.TaskLogs;

public class TaskLogLine
{
    public TaskLogLine(string fileName, string entry)
    {
        FileName = fileName;
        Entry = entry;
    }

    public string FileName { get; }
    public string Entry { get; }

    public override string ToString()
    {
        return "{TaskLogLine F: " + FileName + " E:'" + Entry + "'}";
    }
}

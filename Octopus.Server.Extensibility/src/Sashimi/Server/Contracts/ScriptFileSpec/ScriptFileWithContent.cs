namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;

/// <summary>A script file sent with a command: its name and its text.</summary>
public class ScriptFileWithContent
{
    public ScriptFileWithContent(string fileName, string content)
    {
        FileName = fileName;
        Content = content;
    }

    public string FileName { get; }
    public string Content { get; }
}

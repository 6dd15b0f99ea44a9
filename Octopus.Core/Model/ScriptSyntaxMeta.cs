/*
 * Holds a fixed set of script languages, each with a name and a file extension, and finds one by
 * name. The constructor is private, so only the five static instances exist, and FromName searches
 * them ignoring case, so "bash" gives Bash.
 */
using System;
using System.Linq;

namespace Octopus.Core.Model;

/// <summary>A script language a step can run, with the file extension of its scripts.</summary>
public class ScriptSyntaxMeta
{
    public static readonly ScriptSyntaxMeta PowerShell = new("PowerShell", "ps1");
    public static readonly ScriptSyntaxMeta CSharp = new("CSharp", "csx");
    public static readonly ScriptSyntaxMeta Bash = new("Bash", "sh");
    public static readonly ScriptSyntaxMeta FSharp = new("FSharp", "fsx");
    public static readonly ScriptSyntaxMeta Python = new("Python", "py");

    static readonly ScriptSyntaxMeta[] All = [PowerShell, CSharp, Bash, FSharp, Python];

    ScriptSyntaxMeta(string name, string extension)
    {
        Name = name;
        Extension = extension;
    }

    public string Name { get; }
    public string Extension { get; }

    /// <summary>
    /// Null or an unknown name matches nothing and throws an ArgumentException that quotes the
    /// given value.
    /// </summary>
    public static ScriptSyntaxMeta FromName(string? name)
        => All.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
           ?? throw new ArgumentException($"'{name}' is not a script syntax.", nameof(name));
}

namespace Octopus.Shared.Util;

/// <summary>
/// What happened to one file or document when it was written: its description is the heading
/// under which results count it.
/// </summary>
public sealed class ReplaceStatus
{
    public static readonly ReplaceStatus Created = new("Created");
    public static readonly ReplaceStatus Updated = new("Updated");
    public static readonly ReplaceStatus Unchanged = new("Unchanged");
    public static readonly ReplaceStatus Error = new("Error");
    public static readonly ReplaceStatus MissingDependencies = new("Missing dependencies");
    public static readonly ReplaceStatus SkippedNull = new("Skipped (null)");
    public static readonly ReplaceStatus SkippedNoOverwrite = new("Skipped (no overwrite)");
    public static readonly ReplaceStatus SkippedKeyCollision = new("Skipped (key collision)");
    public static readonly ReplaceStatus SkippedIncomplete = new("Skipped (incomplete)");
    public static readonly ReplaceStatus SkippedTooOld = new("Skipped (too old)");

    ReplaceStatus(string description)
    {
        Description = description;
    }

    public string Description { get; }

    public override string ToString() => Description;
}

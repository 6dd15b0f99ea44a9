namespace Octopus.Core.Model.Projects;

public static class RunbookIdentifierExtensionMethods
{
    /// <summary>A runbook's id as the string that documents referring to it keep.</summary>
    public static string ToLegacyStringId(this string runbookId) => runbookId;
}

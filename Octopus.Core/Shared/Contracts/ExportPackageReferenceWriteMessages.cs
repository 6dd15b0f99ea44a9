using Octopus.Diagnostics;

namespace Octopus.Shared.Contracts;

/// <summary>The task log entries of the package list that an export writes.</summary>
public static class ExportPackageReferenceWriteMessages
{
    public const LogCategory PackageReferenceFile = LogCategory.Info;
}

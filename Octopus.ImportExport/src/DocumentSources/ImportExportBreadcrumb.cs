/*
 * Tracks the path of named documents that nested import or export work is currently inside, and
 * turns any exception thrown in that work into a BreadcrumbedException that carries the path. Each
 * WithinChildBreadcrumb call builds a child crumb from the parent's labels plus one new label and
 * runs the caller's action with it. Any exception is caught, logged as a warning or a fatal error
 * depending on the inherited flag and the logging ownership, and then rethrown. The root crumb
 * starts with no labels.
 */
using System;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Shared.Util;

namespace Octopus.ImportExport.DocumentSources;

internal abstract class ImportExportBreadcrumb
{
    /// <summary>
    /// Labels ordered from the outermost document to the innermost; ToString joins them with "
    /// =&gt; ".
    /// </summary>
    private readonly string[] Ancestors;

    protected ImportExportBreadcrumb(string[] documentAncestors, bool forceExceptionsToBeWarnings)
    {
        ForceExceptionsToBeWarnings = forceExceptionsToBeWarnings;
        Ancestors = documentAncestors;
    }

    public bool ForceExceptionsToBeWarnings { get; }

    public void WithinChildBreadcrumb<TChildModel>(
        TChildModel document,
        Action<ImportExportBreadcrumb<TChildModel>> action,
        ITaskLog taskLog = null,
        LoggingBlockOwnership loggingBlockOwnership = LoggingBlockOwnership.Default,
        bool forceExceptionsToBeWarnings = false)
        where TChildModel : INamed
        => WithinChildBreadcrumb(document.Name, action, taskLog, loggingBlockOwnership, forceExceptionsToBeWarnings);

    public void WithinChildBreadcrumb<TChildModel>(
        string documentName,
        Action<ImportExportBreadcrumb<TChildModel>> action,
        ITaskLog taskLog = null,
        LoggingBlockOwnership loggingBlockOwnership = LoggingBlockOwnership.Default,
        bool forceExceptionsToBeWarnings = false)
    {
        // The flag is ORed, so once any ancestor forces warnings, every descendant does too,
        // whatever it passes in.
        var childCrumbs = new ImportExportBreadcrumb<TChildModel>(Ancestors, documentName, ForceExceptionsToBeWarnings || forceExceptionsToBeWarnings);

        // The int result is a placeholder, so this void overload can reuse the Func-based wrapper.
        WrapExceptions<int>(childCrumbs, () =>
        {
            action(childCrumbs);
            return 0;
        }, taskLog, loggingBlockOwnership);
    }

    public TReturn WithinChildBreadcrumb<TChildModel, TReturn>(
        TChildModel document,
        Func<ImportExportBreadcrumb<TChildModel>, TReturn> action,
        ITaskLog taskLog = null,
        LoggingBlockOwnership loggingBlockOwnership = LoggingBlockOwnership.Default,
        bool forceExceptionsToBeWarnings = false)
        where TChildModel : INamed
    {
        var childCrumbs = new ImportExportBreadcrumb<TChildModel>(Ancestors, document.Name, ForceExceptionsToBeWarnings || forceExceptionsToBeWarnings);

        return WrapExceptions(childCrumbs, () => action(childCrumbs), taskLog, loggingBlockOwnership);
    }

    private static TReturn WrapExceptions<TReturn>(
        ImportExportBreadcrumb breadcrumb,
        Func<TReturn> action,
        ITaskLog taskLog,
        LoggingBlockOwnership loggingBlockOwnership)
    {
        try
        {
            return action();
        }
        catch (BreadcrumbedException breadcrumbedException)
        {
            // Only Default ownership logs here; any other value skips logging but still rethrows.
            if (loggingBlockOwnership == LoggingBlockOwnership.Default)
            {
                if (breadcrumb.ForceExceptionsToBeWarnings)
                {
                    taskLog?.Warn(breadcrumbedException.Message);
                }
                else
                {
                    taskLog?.Fatal(breadcrumbedException.Message);
                }
            }

            throw;
        }
        catch (Exception exception)
        {
            // The exception first goes through UnpackFromContainers, and the result supplies both
            // the message and the inner exception of the wrapper.
            var unpackedException = exception.UnpackFromContainers();

            var breadcrumbedException = new BreadcrumbedException(breadcrumb, unpackedException.Message, unpackedException);

            if (loggingBlockOwnership == LoggingBlockOwnership.Default)
            {
                if (breadcrumb.ForceExceptionsToBeWarnings)
                {
                    taskLog?.Warn(breadcrumbedException.Message);
                }
                else
                {
                    taskLog?.Fatal(breadcrumbedException.Message);
                }
            }

            throw breadcrumbedException;
        }
    }

    public override string ToString()
    {
        return string.Join(" => ", Ancestors);
    }
}

/// <summary>
/// Has no labels and does not force warnings, so its ToString is empty and it only serves as the
/// parent for the first real crumbs.
/// </summary>
internal class RootImportExportBreadcrumb() : ImportExportBreadcrumb([], false);

internal class ImportExportBreadcrumb<TModel> : ImportExportBreadcrumb
{
    /// <summary>
    /// The collection expression builds a new array from the parent's labels plus this one, so the
    /// parent crumb keeps its own path.
    /// </summary>
    internal ImportExportBreadcrumb(string[] existingCrumbs, string documentName, bool forceExceptionsToBeWarnings) : base(
        [..existingCrumbs, GenerateText(documentName)],
        forceExceptionsToBeWarnings)
    {
    }
        
    private static string GenerateText(string documentName)
    {
        // A null or empty name leaves just the split type name. A document named "Main" adds "
        // 'Main'" after the type name.
        var name = documentName.IsNullOrEmpty() ? "" : $" '{documentName}'";
        return $"{typeof(TModel).Name.SplitPascalCase()}{name}";
    }
}

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Projects;
using Octopus.Git;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Persistence.Git;

/// <summary>
/// Stand-in for the Git repositories of version-controlled projects: the runbooks (each with its
/// process) that a project's repository holds at each ref, kept in memory as they are put. The
/// program's file format for runbooks in Git is not in the parts, so nothing is read from a
/// repository; a ref is known once runbooks are put at it. Refs are compared by their canonical
/// names, so "main" and "refs/heads/main" are the same branch.
/// </summary>
public class VersionControlledRunbookStore
{
    readonly ConcurrentDictionary<(ProjectId, string), List<(Runbook Runbook, RunbookProcess Process)>> refs = new();

    public void Put(ProjectId projectId, string gitRef, Runbook runbook, RunbookProcess process)
    {
        var runbooks = refs.GetOrAdd((projectId, Canonical(gitRef)), _ => new());
        lock (runbooks)
        {
            runbooks.RemoveAll(r => r.Runbook.Id == runbook.Id);
            runbooks.Add((runbook, process));
        }
    }

    /// <summary>The runbooks of the project at the ref, or null where the repository has no such ref.</summary>
    public IReadOnlyList<(Runbook Runbook, RunbookProcess Process)>? RunbooksAt(ProjectId projectId, string gitRef)
    {
        if (!refs.TryGetValue((projectId, Canonical(gitRef)), out var runbooks))
            return null;
        lock (runbooks)
            return runbooks.ToArray();
    }

    static string Canonical(string gitRef) => gitRef.ToGitRef().ToCanonicalName();
}

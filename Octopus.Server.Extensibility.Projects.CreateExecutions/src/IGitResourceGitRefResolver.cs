/*
 * Collects Git resource identifiers through Add, then resolves a Git ref per action and resource.
 */
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public interface IGitResourceGitRefResolver
    {
        void Add(string gitResourceDelimitedIdentifier);
        GitUnknownRef ResolveGitRef(string actionName, string gitResourceName, string defaultBranch);
    }
}

/*
 * Parses step-to-git-ref overrides written as step:ref or step:resource:ref (or with '=') and
 * stores them keyed by step and git resource name. ResolveGitRef later looks up a pair and falls
 * back to the supplied default branch when no override exists or the override is '*'. Add must be
 * called before resolution for an override to take effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class GitResourceGitRefResolver : IGitResourceGitRefResolver
    {
        /// <summary>
        /// Keyed by (action name, resource name); two-part input stores an empty resource name, so
        /// it matches only lookups that pass an empty name. Adding the same pair twice throws from
        /// Dictionary.Add.
        /// </summary>
        readonly Dictionary<(string, string), GitUnknownRef> gitResourceRefs = new();
        static readonly char[] Delimiters = new[] { ':', '=' };
        const string WildCard = "*";

        public void Add(string gitResourceDelimitedIdentifier)
        {
            if (string.IsNullOrWhiteSpace(gitResourceDelimitedIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(gitResourceDelimitedIdentifier));

            // The first delimiter in array order that appears anywhere wins, so ':' takes
            // priority: "Deploy=main:x" splits on ':' into "Deploy=main" and "x".
            var delimiter = Delimiters
                .Where(gitResourceDelimitedIdentifier.Contains)
                .Select(c => (char?)c)
                .FirstOrDefault();

            if (!delimiter.HasValue)
            {
                throw new ArgumentException($"The gitResource argument '{gitResourceDelimitedIdentifier}' must use either the ':' or '=' delimiter.");
            }

            // RemoveEmptyEntries drops empty segments, so "Deploy::main" yields two parts and is
            // read as step plus ref with no resource name.
            var parts = gitResourceDelimitedIdentifier.Split(delimiter.Value, StringSplitOptions.RemoveEmptyEntries);

            var actionName = parts[0];

            string resourceName;
            string gitRef;

            // One or more than three parts is rejected; for example "Deploy" alone has no
            // delimiter and fails earlier, while "a:b:c:d" lands in the default case.
            switch (parts.Length)
            {
                case 2:
                    resourceName = string.Empty;
                    gitRef = parts[1];
                    break;
                case 3:
                    resourceName = parts[1];
                    gitRef = parts[2];
                    break;
                default:
                    throw new ArgumentException($"The gitResource argument '{gitResourceDelimitedIdentifier}' does not use the expected format of {{Step Name}}{delimiter}{{GitRef}} or {{StepName}}{delimiter}{{GitResourceName}}{delimiter}{{GitRef}}");
            }

            gitResourceRefs.Add((actionName, resourceName), gitRef.ToGitUnknownRef());
        }

        public GitUnknownRef ResolveGitRef(string actionName, string gitResourceName, string defaultBranch)
        {
            var defaultRef = defaultBranch.ToGitUnknownRef();

            if (gitResourceRefs.TryGetValue((actionName, gitResourceName), out var gitResourceRef))
            {
                // A stored "*" means use the default branch, as does a missing entry.
                return gitResourceRef == WildCard.ToGitUnknownRef() ? defaultRef : gitResourceRef;
            }

            return defaultRef;
        }
    }
}

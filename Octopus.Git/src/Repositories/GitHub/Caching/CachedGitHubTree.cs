/*
 * Copies an Octokit tree response into compact cache objects that keep each entry's path, target
 * SHA and type, and adds up an approximate byte size from string lengths.
 */
using System.Collections.Generic;
using Octokit;
using TreeItem = Octokit.TreeItem;

namespace Octopus.Git.Repositories.GitHub.Caching
{
    internal class CachedGitHubTree : ICachedGitHubObject
    {
        public string Sha { get; }

        public CachedGitHubTreeItem[] Entries { get; }

        public int Size { get; }

        internal CachedGitHubTree(TreeResponse tree)
        {
            var propertySize = 0;
            var entries = new List<CachedGitHubTreeItem>(tree.Tree.Count);
            foreach (var entry in tree.Tree)
            {
                var treeItem = new CachedGitHubTreeItem(entry);
                propertySize += treeItem.Size;
                entries.Add(treeItem);
            }
            Sha = tree.Sha;
            Entries = entries.ToArray();
            // Size counts two bytes per character, so a 40-character SHA adds 80 to the summed
            // entry sizes.
            Size = propertySize + Sha.Length * 2;
        }
    }

    internal class CachedGitHubTreeItem
    {
        public string Path { get; }
        public string Target { get; }
        public TreeType Type { get; }

        public int Size { get; }

        internal CachedGitHubTreeItem(TreeItem treeItem)
        {
            Path = treeItem.Path;
            Target = treeItem.Sha;
            Type = treeItem.Type.Value;
            // For example, path "a.txt" with a 40-character SHA gives (5 + 40) * 2 = 90.
            Size = (Path.Length + Target.Length) * 2;
        }
    }
}

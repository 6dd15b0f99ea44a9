/*
 * Adds a KubernetesNamespace column to ArgoCDApplication and fills it from each row's stored
 * manifest. The column is first added as nullable. Each row's YAML manifest is then parsed, and
 * FindNamespace reads metadata.namespace from the first document. Only after the updates is the
 * column made NOT NULL. Export sets are not changed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using YamlDotNet.RepresentationModel;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0607AddNamespaceToArgoCDApplication : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[ArgoCDApplication]
                                        ADD [KubernetesNamespace] NVARCHAR(253) NULL
                                        """);

        // All rows are buffered with ToList before the per-row updates run.
        foreach (var r in commandExecutor.Stream("SELECT [Id], [Manifest] FROM [dbo].[ArgoCDApplication]", record =>
                         new Row((string)record["Id"], (string)record["Manifest"])).ToList())
        {
            var yaml = new YamlStream();
            yaml.Load(new StringReader(r.Manifest));
            // A manifest with no documents, no metadata mapping or no scalar namespace falls back
            // to "argocd". For example, metadata: {namespace: apps} gives apps.
            var ns = FindNamespace(yaml.Documents.FirstOrDefault()) ?? "argocd";

            commandExecutor.ExecuteNonQuery("""
                                            UPDATE [dbo].[ArgoCDApplication]
                                            SET [KubernetesNamespace] = @ns
                                            WHERE [Id] = @id
                                            """,
                new Dictionary<string, object>
                {
                    ["id"] = r.Id,
                    ["ns"] = ns,
                });
        }

        // This runs after the loop so the constraint is tightened only once each row has been
        // given a namespace.
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[ArgoCDApplication]
                                        ALTER COLUMN [KubernetesNamespace] NVARCHAR(253) NOT NULL
                                        """);
    }

    /// <summary>
    /// Walks from the root mapping to metadata and then to namespace, and returns null at the first
    /// step whose node is missing or of another kind.
    /// </summary>
    private static string? FindNamespace(YamlDocument? document)
    {
        if (document?.RootNode is YamlMappingNode root && root.Children.TryGetValue("metadata", out var metadata))
            if (metadata is YamlMappingNode metadataMapping &&
                metadataMapping.Children.TryGetValue("namespace", out var ns))
                if (ns is YamlScalarNode nsNode)
                    return nsNode.Value;

        return null;
    }

    /// <summary>
    /// Holds a row's Id and raw manifest text.
    /// </summary>
    record Row(string Id, string Manifest);
}

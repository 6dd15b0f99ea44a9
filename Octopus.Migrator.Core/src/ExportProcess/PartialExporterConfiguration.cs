/*
 * Holds the settings for a partial export: which project groups and projects to take, how releases
 * are picked, and which kinds of data to skip. The constructor copies the arguments into read-only
 * fields and rejects two invalid combinations. ToString turns the settings into a readable summary
 * that ends with the base configuration's summary.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Octopus.Core.Security.MasterKey;
using Octopus.CoreUtilities.Extensions;
using Octopus.Diagnostics;
using Octopus.Versioning;

namespace Octopus.Migrator.Core.ExportProcess
{
    public class PartialExporterConfiguration : ExporterConfiguration
    {
        public readonly string[] ProjectGroupNames;
        public readonly string[] ProjectNames;
        public readonly string ReleaseExpression;
        public readonly ReleaseRangeKind ReleaseRange;
        public readonly IVersion MinReleaseVersionToExport;
        public readonly IVersion MaxReleaseVersionToExport;
        public readonly bool IgnoreHistory;
        public readonly bool IgnoreDeployments;
        public readonly bool IgnoreTenants;
        public readonly bool IgnoreCertificates;
        public readonly bool IgnoreMachines;

        /// <summary>
        /// includeTaskLogs, cleanDirectory and inlineScriptHandling are passed only to the base
        /// class.
        /// </summary>
        public PartialExporterConfiguration(
            string directory,
            IMasterKeyEncryption encryption,
            JsonSerializerSettings jsonSerializerSettings,
            System.Collections.Generic.IEnumerable<string> projectGroupNames,
            System.Collections.Generic.IEnumerable<string> projectNames,
            string releaseExpression,
            ReleaseRangeKind releaseRange,
            IVersion minReleaseVersionToExport,
            IVersion maxReleaseVersionToExport,
            bool ignoreHistory,
            bool ignoreDeployments,
            bool ignoreTenants,
            bool ignoreCertificates,
            bool ignoreMachines,
            bool includeTaskLogs,
            bool cleanDirectory,
            InlineScriptBehaviour inlineScriptHandling)
            : base(
                directory,
                encryption,
                jsonSerializerSettings,
                includeTaskLogs,
                cleanDirectory,
                inlineScriptHandling)
        {
            // A null sequence becomes an empty array, so later code can use Length and Any without
            // null checks.
            ProjectGroupNames = projectGroupNames?.ToArray() ?? new string[]{};
            ProjectNames = projectNames?.ToArray() ?? new string[]{};
            ReleaseExpression = releaseExpression;
            ReleaseRange = releaseRange;
            MinReleaseVersionToExport = minReleaseVersionToExport;
            MaxReleaseVersionToExport = maxReleaseVersionToExport;
            IgnoreHistory = ignoreHistory;
            IgnoreDeployments = ignoreDeployments;
            IgnoreTenants = ignoreTenants;
            IgnoreCertificates = ignoreCertificates;
            IgnoreMachines = ignoreMachines;

            // Both lists empty means nothing would be exported, so construction fails.
            if (ProjectNames.Length == 0 && ProjectGroupNames.Length == 0)
            {
                throw new Exception("We should never end up with no project groups nor projects to export.");
            }
            
            // Skipping history is only allowed with ReleaseRangeKind.None, since no release range
            // can be exported without history.
            if (ignoreHistory && releaseRange != ReleaseRangeKind.None)
            {
                throw new Exception("We should never end up with a conflict between ignoring history and the ReleaseRangeKind. When ignoring history we should have ReleaseRangeKind.None.");
            }
        }
        
        /// <summary>
        /// Either flag turns off deployments, so both must be false for this to return true.
        /// </summary>
        public bool ShouldExportDeploymentsAndChildren()
        {
            return !IgnoreHistory && !IgnoreDeployments;
        }
        
        public override string ToString()
        {
            var builder = new StringBuilder();
            // Group and project lines are written only when their lists are not empty.
            if (ProjectGroupNames.Any())
                builder.AppendLine($"Project Groups: {ProjectGroupNames.ToSingleQuotedCommaSeperated()}");
            if (ProjectNames.Any())
                builder.AppendLine($"Projects: {ProjectNames.ToSingleQuotedCommaSeperated()}");
            // Prints the release expression but not ReleaseRange or the minimum and maximum
            // versions.
            builder.AppendLine($"Releases: {ReleaseExpression}");
            builder.AppendLine($"Ignore History: {IgnoreHistory}");
            builder.AppendLine($"Ignore Deployments: {IgnoreDeployments}");
            builder.AppendLine($"Ignore Tenants: {IgnoreTenants}");
            builder.AppendLine($"Ignore Certificates: {IgnoreCertificates}");
            builder.AppendLine($"Ignore Machines: {IgnoreMachines}");
            builder.AppendLine(base.ToString());
            return builder.ToString();
        }

        public enum ReleaseRangeKind
        {
            All,
            BetweenMinAndMaxVersion,
            SpecificVersion,
            None
        }
    }
}

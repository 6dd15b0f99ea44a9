/*
 * Fixes the order in which importers run: an importer's position in one static list of importer
 * types is its order number. Construction checks every supplied importer against that list and
 * fails at the first one missing. For looks up the same list and throws if the type is absent.
 */
using System;
using System.Collections.Generic;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ImportOrder
    {
        /// <summary>
        /// A type's position in this list is its import order, so an importer must come after those
        /// whose documents it refers to; for example SpaceImporter is 0 and FeedImporter is 2.
        /// Types are matched exactly, so a subclass of a listed importer is not found.
        /// </summary>
        static readonly Type[] ImportOrderOfAllImporters =
        {
            typeof(SpaceImporter),
            typeof(TagSetImporter),
            typeof(FeedImporter),
            typeof(UserImporter),
            typeof(TeamImporter),
            typeof(MachinePolicyImporter),
            typeof(CertificateImporter),
            typeof(ExtensionConfigurationImporter),
            typeof(UserRoleImporter),
            typeof(ScopedUserRoleImporter),
            typeof(SmtpConfigurationImporter),
            typeof(LifecycleImporter),
            typeof(LibraryVariableSetImporter),
            typeof(ProjectGroupImporter),
            typeof(ServerConfigurationImporter),
            typeof(WebPortalConfigurationImporter),
            typeof(SubscriptionImporter),
            typeof(ServerTaskImporter),
            typeof(ArtifactImporter),
            typeof(ReleaseImporter),
            typeof(ProxyImporter),
            typeof(ProjectTriggerImporter),
            typeof(ProjectImporter),
            typeof(LicenseImporter),
            typeof(FeaturesConfigurationImporter),
            typeof(DeploymentEnvironmentImporter),
            typeof(WorkerPoolImporter),
            typeof(CertificateConfigurationImporter),
            typeof(CommunityActionTemplateImporter),
            typeof(ActionTemplateImporter),
            typeof(DeploymentProcessImporter),
            typeof(DashboardConfigurationImporter),
            typeof(ApiKeyImporter),
            typeof(SpaceAccountImporter),
            typeof(AccountImporter),
            typeof(DeploymentTargetImporter),
            typeof(WorkerImporter),
            typeof(ProjectVariablesImporter),
            typeof(LibraryVariablesImporter),
            typeof(EventImporter),
            typeof(TenantImporter),
            typeof(TenantVariableImporter),
            typeof(ChannelImporter),
            typeof(DeploymentImporter),
            typeof(ActionTemplateVersionImporter),
            typeof(RunbookImporter),
            typeof(RunbookProcessImporter),
            typeof(RunbookSnapshotImporter),
            typeof(RunbookRunImporter)
        };

        public ImportOrder(IEnumerable<IImporter> importers)
        {
            AssertOrderSpecifiedForAllImporters(importers);
        }

        /// <summary>
        /// Returns the zero-based index of the importer's runtime type, so TagSetImporter gives 1.
        /// </summary>
        public int For(IImporter importer)
        {
            var order = Array.IndexOf(ImportOrderOfAllImporters, importer.GetType());
            if (order == -1)
                throw new ArgumentException($"Import order could not be determined for importer of type {importer.GetType()}");

            return order;
        }

        /// <summary>
        /// Walks the supplied importers once and stops at the first type missing from the list,
        /// naming it in the message. An empty sequence passes.
        /// </summary>
        void AssertOrderSpecifiedForAllImporters(IEnumerable<IImporter> importers)
        {
            foreach (var importer in importers)
            {
                var type = importer.GetType();
                if (Array.IndexOf(ImportOrderOfAllImporters, type) == -1)
                    throw new ImportOrderNotSpecfiedException(
                        $"Import order for {type.Name} hasn't been specified. " +
                        $"Go to {typeof(ImportOrder).FullName} and specify the order in such a way that the dependecies of {type.Name} are imported first.");
            }
        }
    }

    /// <summary>
    /// Thrown while constructing ImportOrder when an importer type has no place in the order list.
    /// </summary>
    public class ImportOrderNotSpecfiedException : Exception
    {
        public ImportOrderNotSpecfiedException(string message) : base(message)
        {
        }
    }
}

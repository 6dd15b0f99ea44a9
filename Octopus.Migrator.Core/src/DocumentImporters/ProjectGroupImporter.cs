/*
 * Imports project groups: a group with no existing match is converted by the base conventions,
 * while an existing group is updated with only the source's name and description and keeps all its
 * other data.
 */
using FluentValidation;
using Octopus.Core.Model.Projects;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class ProjectGroupImporter : ConventionBasedImporter<ProjectGroup>
    {
        public ProjectGroupImporter(IValidator<ProjectGroup> validator, ISystemLog systemLog) : base(systemLog, validator) { }

        protected override ProjectGroup Convert(ImportedDocument source, ImportContext context, string destinationId, ProjectGroup existing)
        {
            if (existing == null)
                return base.Convert(source, context, destinationId, existing);

            UpdateFromSource(existing, source);

            return existing;
        }

        /// <summary>
        /// Each field is changed only when it differs, so a matching name or description triggers
        /// no change call.
        /// </summary>
        static void UpdateFromSource(ProjectGroup group, ImportedDocument source)
        {
            var importGroup = source.Import<ProjectGroup>();
            if(importGroup.Name != group.Name)
                group.ChangeName(importGroup.Name);

            if(importGroup.Description != group.Description)
                group.ChangeDescription(importGroup.Description);
        }
    }
}

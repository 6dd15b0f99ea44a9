/*
 * Imports user roles. When the role already exists in the destination, the result keeps the union
 * of the imported and existing space and system permissions, so an import never removes a
 * permission the destination already grants.
 */
using System.Linq;
using Newtonsoft.Json;
using Octopus.Core.Model.Users;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using FluentValidation;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class UserRoleImporter : ConventionBasedImporter<UserRole>
    {
        public UserRoleImporter(IValidator<UserRole> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        protected override UserRole Convert(ImportedDocument source, ImportContext context, string destinationId, UserRole? existing)
        {
            var destination = base.Convert(source, context, destinationId, existing);

            if (existing != null)
            {
                //Combine the permissions of the imported UserRole with those of the existing one, if it already exists
                destination.ChangeSpacePermissions(destination.GetSpacePermissions().Union(existing.GetSpacePermissions()));
                // Union drops duplicates: imported {A,B} with existing {B,C} gives {A,B,C}.
                destination.ChangeSystemPermissions(destination.GetSystemPermissions().Union(existing.GetSystemPermissions()));
            }

            return destination;
        }
    }
}

/*
 * Imports users only when the destination has no matching user. An existing destination user is
 * returned as is, so no imported field overwrites it.
 */
using System;
using Newtonsoft.Json;
using Octopus.Core.Model.Users;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Core.Validation;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public class UserImporter : ConventionBasedImporter<User, UserId>
    {
        public UserImporter(IDocumentValidator<User> validator, ISystemLog systemLog) : base(systemLog, validator)
        {
        }

        protected override User Convert(ImportedDocument source, ImportContext context, string destinationId, User? existing)
        {
            if(existing != null) //For existing user we should NOT touch anything as we might corrupt authentication details
                return existing;
            
            // Existing is null here, so the base conversion builds a fresh user.
            var destination = base.Convert(source, context, destinationId, null);
            // A display name that is empty or only whitespace, such as "  ", falls back to the
            // username.
            if (string.IsNullOrWhiteSpace(destination.DisplayName))
            {
                destination.DisplayName = destination.Username;
            }
            return destination;
        }
    }
}

/*
 * Extension methods that carry a logo over from the source to the destination. If the remap gives
 * no logo attachment, the logo is removed.
 */
using Octopus.Core.Migrator;

using Octopus.Core.Model;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.DocumentImporters
{
    public static class DocumentImporterExtensionMethods
    {
        public static void RemapLogo(this IHaveLogo destination, ImportContext context, SpaceId sourceSpaceId, string sourceId)
        {
            // A document that already has a logo key keeps its own mime type and only has the key
            // remapped.
            if (destination.LogoAttachmentKey != null)
            {
                AssignLogoIfRemapped(destination, context, sourceSpaceId, destination.LogoAttachmentKey.Value, destination.LogoAttachmentMimeType);
                return;
            }

            // 2.6 logos were simple jpegs with an key based on the id of the parent object.
            var logoAttachmentKey = $"attachments/{sourceId.ToLowerInvariant()}/logo";
            var logoMimeType = new LogoAttachmentMimeType("image/jpeg");
            AssignLogoIfRemapped(destination, context, sourceSpaceId, logoAttachmentKey, logoMimeType);
        }

        private static void AssignLogoIfRemapped(IHaveLogo destination, ImportContext context, SpaceId sourceSpaceId, string logoAttachmentKey, LogoAttachmentMimeType logoMimeType)
        {
            var remappedLogoId = context.IdentityMap.RemapOptional(sourceSpaceId, logoAttachmentKey);
            // A key with no mapping, whether null or empty, removes the destination logo rather
            // than leaving a stale reference.
            if (string.IsNullOrEmpty(remappedLogoId))
            {
                destination.RemoveLogo();
                return;
            }

            destination.ChangeLogo(new LogoAttachmentKey(remappedLogoId), logoMimeType);
        }
    }
}

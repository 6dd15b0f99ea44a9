/*
 * Pairs an IdentityKey with the id of its owner, both settable.
 */
using Octopus.Data.Model;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class KeyAndOwner
    {
        public IdentityKey Key { get; set; }
        public string OwnerId { get; set; }
    }
}

/*
 * A ControlledFailureException that carries the missing Identity and passes no message to its
 * base.
 */
using Octopus.Shared;

namespace Octopus.Migrator.Core.ImportProcess
{
    public class MissingDestinationException : ControlledFailureException
    {
        public MissingDestinationException(Identity identity) => Identity = identity;

        public Identity Identity { get; set; }
    }
}

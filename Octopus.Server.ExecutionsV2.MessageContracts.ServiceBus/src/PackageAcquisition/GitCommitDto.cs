/*
 * Wraps a git commit as a single string Value, with no check on its format.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class GitCommitDto
    {
        public GitCommitDto(string value)
        {
            Value = value;
        }
        
        public string Value { get; }
    }
}

/*
 * Enums for artifact type and Git credential type; NotSpecified comes last, so the default value
 * is UsernamePassword.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ArtifactTypeDto
    {
        Package,
        GitResource
    }
    
    public enum ExecutionGitCredentialType
    {
        UsernamePassword,
        Anonymous,
        Library,
        GitHub,
        NotSpecified
    }

}

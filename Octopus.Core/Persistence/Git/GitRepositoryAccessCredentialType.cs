/*
 * The kinds of credential a Git-stored project's credential reports.
 */
namespace Octopus.Core.Persistence.Git;

public enum GitRepositoryAccessCredentialType
{
    Anonymous,
    UsernamePassword,
    Reference
}

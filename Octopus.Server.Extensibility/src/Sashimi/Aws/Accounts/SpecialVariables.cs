/*
 * Names of the variables a step reads for AWS credentials: whether to use the instance role, and
 * whether to assume a role, with its ARN, session name, duration in seconds and external id. These
 * are plain strings, so a typo names a different variable.
 */
namespace Octopus.Server.Extensibility.Sashimi.Aws.Accounts;

public static class SpecialVariables
{
    public static class Action
    {
        public static class Aws
        {
            public const string UseInstanceRole = "Octopus.Action.AwsAccount.UseInstanceRole";
            public const string AssumeRole = "Octopus.Action.Aws.AssumeRole";
            public const string AssumedRoleArn = "Octopus.Action.Aws.AssumedRoleArn";
            public const string AssumedRoleSession = "Octopus.Action.Aws.AssumedRoleSession";
            public const string AssumeRoleSessionDurationSeconds = "Octopus.Action.Aws.AssumeRoleSessionDurationSeconds";
            public const string AssumeRoleExternalId = "Octopus.Action.Aws.AssumeRoleExternalId";
        }
    }
}

/*
 * Holds the AWS variable-name constants and the JSON shapes of the S3 step-package inputs: version
 * 1 with a plain account field and version 2 with nested authentication settings. Property names
 * map to camelCase JSON keys through JsonProperty.
 */
#nullable enable
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Octopus.Upgraders.CommonUpgraders.SpfDeprecation.S3;

public class AwsActionVariableNames
{
    public const string BucketName = "Octopus.Action.Aws.S3.BucketName";
    public const string TargetMode = "Octopus.Action.Aws.S3.TargetMode";
    public const string ObjectWriterOwnership = "Octopus.Action.Aws.S3.ObjectWriterOwnership";
    public const string PublicAccess = "Octopus.Action.Aws.S3.PublicAccess";
    public const string Region = "Octopus.Action.Aws.Region";
    public const string CloudFormationStackName = "Octopus.Action.Aws.CloudFormationStackName";
    public const string CloudFormationTags = "Octopus.Action.Aws.CloudFormation.Tags";

    public const string AccountId = "Octopus.Action.AwsAccount.Variable";

    //Aws Accounts Role
    public const string AssumeRole = "Octopus.Action.Aws.AssumeRole";
    public const string AssumedRoleArn = "Octopus.Action.Aws.AssumedRoleArn";
    public const string AssumedRoleSession = "Octopus.Action.Aws.AssumedRoleSession";
    public const string AssumeRoleSessionDurationSeconds = "Octopus.Action.Aws.AssumeRoleSessionDurationSeconds";
    public const string AssumeRoleExternalId = "Octopus.Action.Aws.AssumeRoleExternalId";
}

public class BaseAwsCreateS3StepPackageInputs
{
    [JsonProperty("bucketName")]
    public string? BucketName { get; set; }

    [JsonProperty("region")]
    public string? Region { get; set; }

    [JsonProperty("cloudFormationStackName")]
    public string? CloudFormationStackName { get; set; }

    /// <summary>
    /// Non-nullable bools default to false when the key is absent from the JSON.
    /// </summary>
    [JsonProperty("objectWriterOwnership")]
    public bool ObjectWriterOwnerShip { get; set; }
    
    [JsonProperty("publicAccess")]
    public bool PublicAccess { get; set; }

    /// <summary>
    /// Tags start as an empty list; Newtonsoft writes each KeyValuePair as an object with Key and
    /// Value fields.
    /// </summary>
    [JsonProperty("tags")]
    public List<KeyValuePair<string,string>> Tags { get; set; } = new();
}

public class AwsCreateS3StepPackageInputsV1 : BaseAwsCreateS3StepPackageInputs
{
    /// <summary>
    /// Version 1 keeps the AWS account as a single string reference.
    /// </summary>
    [JsonProperty("awsAccount")]
    public string? AwsAccount { get; set; }
}

public class AwsCreateS3StepPackageInputsV2 : BaseAwsCreateS3StepPackageInputs
{
    /// <summary>
    /// Version 2 replaces the account string with this nested object, which is created empty so
    /// Credentials and Role can be set on a fresh instance.
    /// </summary>
    [JsonProperty("authentication")]
    public StepPackageAwsAuthentication Authentication { get; set; } = new();
}

public class StepPackageAwsAuthentication
{
    [JsonProperty("credentials")]
    public StepPackageAwsCredentials Credentials { get; set; } = new();
    

    /// <summary>
    /// Credentials and Role both start as empty objects, so a new instance serializes them as
    /// objects whose fields are null.
    /// </summary>
    [JsonProperty("role")]
    public StepPackageAwsRole Role { get; set; } = new();
}

public class StepPackageAwsCredentials
{
    [JsonProperty("type")]
    public string? Type { get; set; }

    [JsonProperty("account")]
    public string? Account { get; set; }
}

public class StepPackageAwsRole
{
    [JsonProperty("type")]
    public string? Type { get; set; }

    [JsonProperty("arn")]
    public string? Arn { get; set; }

    [JsonProperty("sessionName")]
    public string? SessionName { get; set; }

    /// <summary>
    /// Nullable, so a missing duration stays null instead of becoming 0.
    /// </summary>
    [JsonProperty("sessionDuration")]
    public int? SessionDuration { get; set; }

    [JsonProperty("externalId")]
    public string? ExternalId { get; set; }
}

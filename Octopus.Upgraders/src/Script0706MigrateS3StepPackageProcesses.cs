/*
 * Rewrites the JSON of 'aws-s3-create-bucket' step-package actions into the Octopus.AwsCreateS3
 * action form. UpgradeAction first maps the Inputs fields that both input versions share into a
 * string dictionary. It then adds account and role properties according to the first character of
 * StepPackageVersion, and writes the result as Properties. After that it removes the step-package
 * fields and renames ActionType. An action with no Inputs is only logged and is otherwise left as
 * it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.CommonUpgraders.SpfDeprecation;
using Octopus.Upgraders.CommonUpgraders.SpfDeprecation.S3;
using Serilog;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0706MigrateS3StepPackageProcesses : ISpecificActionJsonUpgrader
    {
        /// <summary>
        /// Used to log each action before and after the rewrite, and to log an unsupported version.
        /// </summary>
        readonly ILogger logger;
        /// <summary>
        /// Written into ActionType once the properties have been built.
        /// </summary>
        const string ToActionType = "Octopus.AwsCreateS3";

        public Script0706MigrateS3StepPackageProcesses(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// The action type this upgrader converts from; ToActionType is the type it converts to.
        /// </summary>
        public string ActionType => "aws-s3-create-bucket";

        /// <summary>
        /// The combined flags apply the same rewrite to deployment processes, runbook processes,
        /// action templates and template versions.
        /// </summary>
        public AffectsActionsIn Affects =>
            AffectsActionsIn.DeploymentProcess |
            AffectsActionsIn.RunbookProcess |
            AffectsActionsIn.ActionTemplate |
            AffectsActionsIn.ActionTemplateVersion;

        public void UpgradeAction(JObject action)
        {
            logger.Information("Performing Script0706MigrateS3StepPackageProcesses Upgrade Action JSON");
            // Dumping the whole JSON before and after makes each rewrite visible in the upgrade
            // log.
            logger.Information("Before:\n" + action);

            var inputs = action["Inputs"];

            if (inputs != null)
            {
                // StepPackageVersion is read only when Inputs exists, and only its first character
                // decides which input schema is used.
                var stepPackageVersion = action["StepPackageVersion"].Value<string>();

                var sharedProperties = MigrateSharedInputProperties(inputs);

                // Example: "2.1.0" starts with '2' and takes the V2 branch. A "3.0.0" or null
                // version matches neither `{}` pattern, so the default branch logs and throws
                // before the action has been changed.
                switch (stepPackageVersion)
                {
                    case {} when stepPackageVersion.StartsWith('1'):
                        // JToken.FromObject turns the dictionary into a JSON object, which
                        // replaces any existing Properties entirely.
                        action["Properties"] = JToken.FromObject(MigrateV1Json(inputs, sharedProperties));
                        break;
                    case {} when stepPackageVersion.StartsWith('2'):
                        action["Properties"] = JToken.FromObject(MigrateV2Json(inputs, sharedProperties));
                        break;
                    default:
                        logger.Error($"Step package version {stepPackageVersion} not supported. Migration ignored.");
                        throw new Exception($"Step package version {stepPackageVersion} not supported. Migration ignored.");
                }

                //remove old fields
                action.Remove("Inputs");
                // The fields are removed only after Properties is built, because the mapping above
                // reads Inputs and the version.
                action.Remove("StepPackageVersion");
                PropertyRemovers.RemoveStepPackageReferenceIds(action, "Packages");
                PropertyRemovers.RemoveStepPackageReferenceIds(action, "GitDependencies");

                // ActionType is overwritten only when the key is present; an action without it
                // does not gain one.
                if (action.ContainsKey("ActionType")) action["ActionType"] = ToActionType;

            }

            logger.Information("After:\n" + action);
        }

        /// <summary>
        /// Deserialises Inputs into the base input type. PublicAccess and ObjectWriterOwnerShip are
        /// stored through ToString, and Tags is serialised to a JSON string, because every property
        /// value is a string.
        /// </summary>
        static Dictionary<string, string> MigrateSharedInputProperties(JToken inputs)
        {
            var sharedInputs = inputs.ToObject<BaseAwsCreateS3StepPackageInputs>();
            return new Dictionary<string, string>
            {
                {"Octopus.Action.Aws.S3.BucketName", sharedInputs.BucketName},
                {"Octopus.Action.Aws.Region", sharedInputs.Region},
                {"Octopus.Action.Aws.CloudFormationStackName", sharedInputs.CloudFormationStackName},
                {"Octopus.Action.Aws.S3.PublicAccess", sharedInputs.PublicAccess.ToString()},
                {"Octopus.Action.Aws.S3.ObjectWriterOwnership", sharedInputs.ObjectWriterOwnerShip.ToString()},
                {"Octopus.Action.Aws.CloudFormation.Tags", JsonConvert.SerializeObject(sharedInputs.Tags)}
            };
        }

        /// <summary>
        /// Adds the account variable to the shared dictionary in place and returns that same
        /// instance. The key cannot collide, because none of the shared keys is the account
        /// variable.
        /// </summary>
        static Dictionary<string, string> MigrateV1Json(JToken inputs, Dictionary<string,string> sharedProperties)
        {
            var v1 = inputs.ToObject<AwsCreateS3StepPackageInputsV1>();

            sharedProperties.Add("Octopus.Action.AwsAccount.Variable", v1.AwsAccount);

            return sharedProperties;
        }

        /// <summary>
        /// Merges the authentication properties into the shared ones. ToDictionary would throw on a
        /// duplicate key, but no authentication key matches any of the six shared keys.
        /// </summary>
        static Dictionary<string, string> MigrateV2Json(JToken inputs, Dictionary<string,string> sharedProperties)
        {
            var v2 = inputs.ToObject<AwsCreateS3StepPackageInputsV2>();

            var awsProperties = MapAwsV2Authentication(v2.Authentication);

            return sharedProperties.Concat(awsProperties)
                .ToDictionary(x => x.Key, x => x.Value);
        }

        static Dictionary<string, string> MapAwsV2Authentication(StepPackageAwsAuthentication awsAuthentication)
        {
            var properties = new Dictionary<string, string>();

            var credentials = awsAuthentication.Credentials;
            // The 'account' and 'oidcAccount' types both map to the account variable; 'worker' and
            // any other type add nothing.
            switch (credentials.Type)
            {
                case "account":
                case "oidcAccount":
                    properties.Add("Octopus.Action.AwsAccount.Variable", credentials.Account);
                    break;
                case "worker":
                    // It will run on Workerpool, dont need to do anything
                    break;
            }

            var role = awsAuthentication.Role;
            // Any role type other than 'assumeRole' records AssumeRole as False. For 'assumeRole',
            // a SessionDuration of 3600 is stored as the string "3600".
            switch (role.Type)
            {
                case "assumeRole":
                    properties.Add("Octopus.Action.Aws.AssumeRole", bool.TrueString);
                    properties.Add("Octopus.Action.Aws.AssumedRoleArn", role.Arn);
                    properties.Add("Octopus.Action.Aws.AssumedRoleSession", role.SessionName);
                    properties.Add("Octopus.Action.Aws.AssumeRoleSessionDurationSeconds", role.SessionDuration.ToString());
                    properties.Add("Octopus.Action.Aws.AssumeRoleExternalId", role.ExternalId);
                    break;
                default:
                    properties.Add("Octopus.Action.Aws.AssumeRole", bool.FalseString);
                    break;
            }

            return properties;
        }
    }
}

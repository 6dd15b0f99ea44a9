/*
 * Defines the names the server sets or reads for machines and actions, as constants in nested
 * classes that mirror the dotted names. Define gives each listed variable a category.
 * DeprecatedAlias links each current package name to its older NuGet-prefixed constant.
 * CustomScripts.Prefix begins a family of names rather than being one.
 */
namespace Octopus.Variables.Special
{
    /// <summary>
    /// The names of the variables and action properties that the server itself sets or reads.
    /// Fields marked [Define] are listed by SpecialVariableCollector; action type names and name
    /// prefixes are not variables and carry no [Define].
    /// </summary>
    public static class SpecialVariables
    {
        public static class Machine
        {
            /// <summary>
            /// Listed under the Machine category. Every other Define here uses Action or Hidden.
            /// </summary>
            [Define(Category = VariableCategory.Machine)]
            public const string Name = "Octopus.Machine.Name";
        }

        public static class Action
        {
            [Define(Category = VariableCategory.Action)]
            public const string TargetRoles = "Octopus.Action.TargetRoles";

            public static class Package
            {
                /// <summary>
                /// Its value, Octopus.TentaclePackage, does not share the Octopus.Action.Package
                /// prefix of the names beside it.
                /// </summary>
                public const string ActionTypeName = "Octopus.TentaclePackage";

                /// <summary>
                /// DeprecatedAlias links this name to the older NuGetFeedId constant below.
                /// PackageId and PackageVersion follow the same pattern.
                /// </summary>
                [Define(Category = VariableCategory.Action)]
                [DeprecatedAlias(NuGetFeedId)]
                public const string FeedId = "Octopus.Action.Package.FeedId";

                [Define(Category = VariableCategory.Action)]
                [DeprecatedAlias(NuGetPackageId)]
                public const string PackageId = "Octopus.Action.Package.PackageId";

                [Define(Category = VariableCategory.Action)]
                [DeprecatedAlias(NuGetPackageVersion)]
                public const string PackageVersion = "Octopus.Action.Package.PackageVersion";

                // The older names of the three above, renamed on import.
                public const string NuGetFeedId = "Octopus.Action.Package.NuGetFeedId";
                /// <summary>
                /// Like NuGetFeedId, these carry no Define, so only the three current names are
                /// listed.
                /// </summary>
                public const string NuGetPackageId = "Octopus.Action.Package.NuGetPackageId";
                public const string NuGetPackageVersion = "Octopus.Action.Package.NuGetPackageVersion";
            }

            public static class Script
            {
                /// <summary>
                /// This is the plain body name. KnownVariables.Action.Script.ScriptBodyBySyntax
                /// builds the per-syntax form by appending the syntax in brackets to this same
                /// text.
                /// </summary>
                [Define(Category = VariableCategory.Action)]
                public const string ScriptBody = "Octopus.Action.Script.ScriptBody";

                [Define(Category = VariableCategory.Action)]
                public const string Syntax = "Octopus.Action.Script.Syntax";
            }

            public static class CustomScripts
            {
                /// <summary>
                /// Ends in a dot, so a full name is this prefix followed by a further segment.
                /// </summary>
                public const string Prefix = "Octopus.Action.CustomScripts.";
            }

            public static class Template
            {
                /// <summary>
                /// Template Id and Version are defined under Hidden, unlike the Action category
                /// used by the other action names.
                /// </summary>
                [Define(Category = VariableCategory.Hidden)]
                public const string Id = "Octopus.Action.Template.Id";

                [Define(Category = VariableCategory.Hidden)]
                public const string Version = "Octopus.Action.Template.Version";
            }

            public static class Azure
            {
                /// <summary>
                /// Names the action type of the deprecated Azure step. Its value lacks the Action
                /// segment used by the variable names below.
                /// </summary>
                public const string ActionTypeNameForDeprecatedAzureStep = "Octopus.Azure";

                [Define(Category = VariableCategory.Action)]
                public const string AccountId = "Octopus.Action.Azure.AccountId";

                [Define(Category = VariableCategory.Action)]
                public const string SubscriptionId = "Octopus.Action.Azure.SubscriptionId";
            }

            public static class Email
            {
                public const string ActionTypeName = "Octopus.Email";

                /// <summary>
                /// The three email names hold team ids for the To, CC and Bcc lists, each in the
                /// Action category.
                /// </summary>
                [Define(Category = VariableCategory.Action)]
                public const string ToTeamIds = "Octopus.Action.Email.ToTeamIds";

                [Define(Category = VariableCategory.Action)]
                public const string CCTeamIds = "Octopus.Action.Email.CCTeamIds";

                [Define(Category = VariableCategory.Action)]
                public const string BccTeamIds = "Octopus.Action.Email.BccTeamIds";
            }

            public static class Manual
            {
                public const string ActionTypeName = "Octopus.Manual";

                [Define(Category = VariableCategory.Action)]
                public const string ResponsibleTeamIds = "Octopus.Action.Manual.ResponsibleTeamIds";
            }

            public static class DeployRelease
            {
                public const string ActionTypeName = "Octopus.DeployRelease";

                [Define(Category = VariableCategory.Action)]
                public const string ProjectId = "Octopus.Action.DeployRelease.ProjectId";
            }

            public static class Ftp
            {
                /// <summary>
                /// Ftp has only a type name here, with no defined properties under it.
                /// </summary>
                public const string ActionTypeName = "Octopus.Ftp";
            }

            public static class Iis
            {
                /// <summary>
                /// Nested two levels, so the name reads Octopus.Action.Iis.WebSite.Bindings.
                /// </summary>
                public static class WebSite
                {
                    [Define(Category = VariableCategory.Action)]
                    public const string Bindings = "Octopus.Action.Iis.WebSite.Bindings";
                }
            }
        }
    }
}

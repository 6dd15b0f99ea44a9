/*
 * Describes the ServiceNow settings a project can edit: a change-controlled flag, a required
 * connection choice, an optional standard change template name and an automatic transition target.
 * GetPropertyMetadata fills the connection options from the configuration store on each call. It
 * fills the transition options from the StateTransitionTarget enum. The three properties after the
 * flag share one applicability rule that ties them to the change-controlled value. The base class
 * calls this method only while the integration is enabled, so connections are listed only then.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.Extensibility.Extensions.Model.Projects;
using Octopus.Server.Extensibility.Metadata;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.MessageContracts.Attributes;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata
{
    public class ServiceNowProjectExtensionSettingsMetadata : ServiceNowMetadataBase, IContributeProjectSettingsMetadata
    {
        /// <summary>
        /// Kept alongside the base class's copy because that field is private there. It is used
        /// here to list the saved connections.
        /// </summary>
        private readonly IServiceNowIntegrationConfigurationStore snowStore;

        public ServiceNowProjectExtensionSettingsMetadata(IServiceNowIntegrationConfigurationStore snowStore) : base(snowStore)
        {
            this.snowStore = snowStore;
        }
        
        protected override List<PropertyMetadata> GetPropertyMetadata()
        {
            // Maps each connection id to its name for the option list. ToDictionary throws if two
            // connections share an id, and no connections give an empty option list.
            var connectionMetadataValues = snowStore.GetConnections().ToDictionary(k => k.Id, v => v.ConnectionName);
            // Key and value are both the enum member name, so the selected value is stored as a
            // name such as None rather than a number.
            var stateTransitionTargets = Enum.GetValues<StateTransitionTarget>().ToDictionary(k => k.ToString(), v => v.ToString());

            // ApplicableIfSpecificValue with DependsOnPropertyValue true makes each property
            // carrying this rule apply only while ServiceNowChangeControlled is true. One instance
            // is reused for all three dependent properties.
            var changeControlledPropertyApplicability = new PropertyApplicability(PropertyApplicabilityMode.ApplicableIfSpecificValue, ChangeControlledPropertyMetadataName)
            {
                DependsOnPropertyValue = true,
            };
            // These names match the keys ServiceNowProjectExtensionSettings reads from JSON. The
            // two constants equal its JsonProperty names, and "StandardChangeTemplateName" and
            // "AutomaticStateTransitionTarget" equal its property names. Renaming one side alone
            // would stop the settings from lining up.
            return new List<PropertyMetadata>
            {
                new PropertyMetadata
                {
                    // Shares its name with the environment flag and is the value the other
                    // properties' applicability rule watches.
                    Name = ChangeControlledPropertyMetadataName,
                    Type = "bool",
                    DisplayInfo = new DisplayInfo
                    {
                        Label = "Change Controlled",
                        Description = "If enabled, deployments from this project to change controlled environments will create or require a change request and wait for approval before deployments can continue.",
                        ExtendedDescription = "Define which environments are change controlled in each environment’s settings."
                    }
                },
                new PropertyMetadata
                {
                    Name = ConnectionIdPropertyMetadataName,
                    Type = "string",
                    DisplayInfo = new DisplayInfo
                    {
                        Label = "ServiceNow Connection",
                        Required = true,
                        Description =
                            "Select the ServiceNow instance where Change Requests for this project will live.",
                        PropertyApplicability = changeControlledPropertyApplicability,
                        Options = new OptionsMetadata
                        {
                            SelectMode = "single",
                            Values = connectionMetadataValues
                        }
                    }
                },
                new PropertyMetadata
                {
                    Name = "StandardChangeTemplateName",
                    Type = "string",
                    DisplayInfo = new DisplayInfo
                    {
                        Label = "Standard Change Template Name",
                        Required = false,
                        Description =
                            "The name of a **standard change template** which exists in ServiceNow's Standard Change Catalogue",
                        ExtendedDescription =
                            "If provided, deployments will create a **standard** change based on the provided template, otherwise a **normal** change will be created.",
                        PropertyApplicability = changeControlledPropertyApplicability
                    }
                },
                new PropertyMetadata
                {
                    Name = "AutomaticStateTransitionTarget",
                    Type = "string",
                    DisplayInfo = new DisplayInfo
                    {
                        Label = "Automatic Transition",
                        Required = false,
                        Description =
                            "Standard changes created by Octopus Deploy for this project will be automatically transitioned through to the desired state, a **normal** change will be created when selecting **None**",
                        ExtendedDescription =
                            "Automatic transition allows a continuous deployment (CD) workflow where a standard change is used to record the details of a deployment, after the deployment has completed the standard change will be moved to the desired state",
                        PropertyApplicability = changeControlledPropertyApplicability,       
                        Options = new OptionsMetadata
                        {
                            SelectMode = "single",
                            Values = stateTransitionTargets
                        }
                    }
                },
            };
        }
    }
}

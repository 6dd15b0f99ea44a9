/*
 * Connects the stored generic OpenID Connect configuration to the settings screens. It lists
 * current values for display, maps the stored model to the editable resource, and applies an
 * edited resource back onto the model. All reads go through the store handed to the base class.
 * Id, ConfigurationSetName and Description come from the configuration and store constants, so the
 * three types report the same names.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    class GenericOidcConfigurationSettingsProvider : ExtensionConfigurationSettingsProvider<GenericOidcConfiguration, GenericOidcConfigurationResource, IGenericOidcConfigurationStore>, IGenericOidcConfigurationSettings
    {
        public GenericOidcConfigurationSettingsProvider(IGenericOidcConfigurationStore configurationDocumentStore) : base(configurationDocumentStore)
        {
        }

        public override string Id => GenericOidcConfiguration.SingletonId;
        public override string ConfigurationSetName => GenericOidcConfigurationStore.ConfigurationSetName;
        public override string Description => GenericOidcConfigurationStore.ConfigurationSetDescription;

        /// <summary>
        /// The third argument of every entry, including IsEnabled itself, is isEnabled, so all
        /// seven carry false while the provider is off. Only IsEnabled is read asynchronously; the
        /// rest come from synchronous getters. ClientSecret and DisplayName are not listed.
        /// </summary>
        public override async ValueTask<List<IConfigurationValue>> GetConfigurationValues(CancellationToken cancellationToken)
        {
            var isEnabled = await ConfigurationDocumentStore.GetIsEnabledAsync(cancellationToken);
            return new List<IConfigurationValue>
            {
                new ConfigurationValue<bool>("Octopus.GenericOidc.IsEnabled", isEnabled, isEnabled, "Is Enabled"),
                new ConfigurationValue<string?>("Octopus.GenericOidc.Issuer", ConfigurationDocumentStore.GetIssuer(), isEnabled, "Issuer"),
                new ConfigurationValue<string?>("Octopus.GenericOidc.ClientId", ConfigurationDocumentStore.GetClientId(), isEnabled, "Client ID"),
                new ConfigurationValue<string>("Octopus.GenericOidc.Scope", ConfigurationDocumentStore.GetScope(), isEnabled, "Scope"),
                new ConfigurationValue<string>("Octopus.GenericOidc.NameClaimType", ConfigurationDocumentStore.GetNameClaimType(), isEnabled, "Name Claim Type"),
                new ConfigurationValue<string>("Octopus.GenericOidc.RoleClaimType", ConfigurationDocumentStore.GetRoleClaimType(), isEnabled, "Role Claim Type"),
                new ConfigurationValue<bool>("Octopus.GenericOidc.AllowAutoUserCreation", ConfigurationDocumentStore.GetAllowAutoUserCreation(), isEnabled, "Allow Auto User Creation")
            };
        }

        /// <summary>
        /// ClientSecret is left unset, so the stored secret is not copied into the resource sent
        /// out.
        /// </summary>
        protected override GenericOidcConfigurationResource MapToResource(GenericOidcConfiguration model)
        {
            return new GenericOidcConfigurationResource
            {
                Id = model.Id,
                IsEnabled = model.IsEnabled,
                Issuer = model.Issuer,
                ClientId = model.ClientId,
                Scope = model.Scope,
                NameClaimType = model.NameClaimType,
                RoleClaimType = model.RoleClaimType,
                DisplayName = model.DisplayName,
                AllowAutoUserCreation = model.AllowAutoUserCreation
            };
        }

        protected override void ModifyModel(GenericOidcConfigurationResource resource, GenericOidcConfiguration model)
        {
            model.IsEnabled = resource.IsEnabled;
            model.Issuer = resource.Issuer;
            model.ClientId = resource.ClientId;
            // A null or empty secret keeps the stored one. Any other value, including whitespace,
            // replaces it wrapped as a SensitiveString.
            if (!string.IsNullOrEmpty(resource.ClientSecret))
                model.ClientSecret = new SensitiveString(resource.ClientSecret);
            // ?? falls back only on null. Example: Scope null keeps model.Scope; Scope "" stores
            // "". Issuer, ClientId and DisplayName are assigned directly, so null clears them.
            model.Scope = resource.Scope ?? model.Scope;
            model.NameClaimType = resource.NameClaimType ?? model.NameClaimType;
            model.RoleClaimType = resource.RoleClaimType ?? model.RoleClaimType;
            model.DisplayName = resource.DisplayName;
            model.AllowAutoUserCreation = resource.AllowAutoUserCreation;
        }
    }
}

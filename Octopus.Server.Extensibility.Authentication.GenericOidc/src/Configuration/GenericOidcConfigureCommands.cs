/*
 * Supplies configure-command options that each write one generic OpenID Connect setting straight
 * to the configuration store and then log the change. Nothing is written until an option's handler
 * is invoked with its value. Each option sets a single value, so options can be given in any
 * combination.
 */
using System.Collections.Generic;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration
{
    /// <summary>
    /// The configure command's options for this provider, e.g. "--genericOidcIssuer=https://idp.example".
    /// </summary>
    class GenericOidcConfigureCommands : IContributeToConfigureCommand
    {
        readonly ISystemLog log;
        readonly IGenericOidcConfigurationStore configurationStore;

        public GenericOidcConfigureCommands(ISystemLog log, IGenericOidcConfigurationStore configurationStore)
        {
            this.log = log;
            this.configurationStore = configurationStore;
        }

        /// <summary>
        /// An iterator: each option is created only as the caller enumerates, and the lambdas
        /// capture this instance's store and log.
        /// </summary>
        public IEnumerable<ConfigureCommandOption> GetOptions()
        {
            yield return new ConfigureCommandOption("genericOidcIsEnabled", "Set whether OpenID Connect sign-in is enabled.", v =>
            {
                // bool.Parse accepts only "true" or "false", in any letter case. Something like
                // "yes" throws FormatException before the store is touched.
                var isEnabled = bool.Parse(v);
                configurationStore.SetIsEnabled(isEnabled);
                log.Info($"OpenID Connect IsEnabled set to: {isEnabled}");
            });
            yield return new ConfigureCommandOption("genericOidcIssuer", "The OpenID Connect issuer (the identity provider's address).", v =>
            {
                configurationStore.SetIssuer(v);
                log.Info($"OpenID Connect Issuer set to: {v}");
            });
            yield return new ConfigureCommandOption("genericOidcClientId", "The client ID this server has at the identity provider.", v =>
            {
                configurationStore.SetClientId(v);
                log.Info($"OpenID Connect ClientId set to: {v}");
            });
            yield return new ConfigureCommandOption("genericOidcClientSecret", "The client secret this server has at the identity provider.", v =>
            {
                // The raw argument is wrapped as a SensitiveString before it is stored.
                configurationStore.SetClientSecret(new SensitiveString(v));
                // Unlike the other options, this one does not echo its value into the log.
                log.Info("OpenID Connect ClientSecret set");
            });
            yield return new ConfigureCommandOption("genericOidcScope", "The scopes to ask for.", v =>
            {
                // The value is stored as given, with no splitting or checking of the scope list.
                configurationStore.SetScope(v);
                log.Info($"OpenID Connect Scope set to: {v}");
            });
            yield return new ConfigureCommandOption("genericOidcDisplayName", "The name shown on the sign-in button.", v =>
            {
                configurationStore.SetDisplayName(v);
                log.Info($"OpenID Connect DisplayName set to: {v}");
            });
            yield return new ConfigureCommandOption("genericOidcNameClaimType", "The claim that holds the user's display name.", v =>
            {
                configurationStore.SetNameClaimType(v);
                log.Info($"OpenID Connect NameClaimType set to: {v}");
            });
            yield return new ConfigureCommandOption("genericOidcRoleClaimType", "The claim that holds the user's roles (external groups).", v =>
            {
                configurationStore.SetRoleClaimType(v);
                log.Info($"OpenID Connect RoleClaimType set to: {v}");
            });
            yield return new ConfigureCommandOption("genericOidcAllowAutoUserCreation", "Whether users new to this server are created on sign-in.", v =>
            {
                // Parsed the same way as genericOidcIsEnabled, so a value that isn't true or false
                // throws before anything is stored.
                var allow = bool.Parse(v);
                configurationStore.SetAllowAutoUserCreation(allow);
                log.Info($"OpenID Connect AllowAutoUserCreation set to: {allow}");
            });
        }
    }
}

/*
 * Registers the generic OpenID Connect plugin's services with Autofac so the host can resolve
 * them, and defines the feature toggle that gates its login routes. The discoverer, identity
 * creator, key JSON parser and key retriever are scoped to the root lifetime scope, so one
 * instance is shared for the life of the container. Every other registration gives a fresh
 * instance on each resolve. The three web actions and the toggle are registered as their own
 * concrete types because GenericOidcApi names those types directly when adding routes. The
 * authentication provider is exposed under several host interfaces as well as itself, because the
 * API module and the home links contributor take the concrete class.
 */
using Autofac;
using NodaTime;
using Octopus.Diagnostics;
using Octopus.FeatureToggles;
using Octopus.Server.Extensibility.Authentication.Extensions;
using Octopus.Server.Extensibility.Authentication.Extensions.Identities;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Identities;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Infrastructure;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Tokens;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Web;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Infrastructure;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;
using Octopus.Server.Extensibility.Extensions;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.MasterKey;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Time;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc
{
    [OctopusPlugin("GenericOidc", "Octopus Deploy")]
    public class GenericOidcExtension : global::Autofac.Module
    {
        /// <summary>
        /// Each registration maps a concrete class to the service types the host asks for, and its
        /// lifetime call decides how many instances exist.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Root lifetime scope means every resolve, from any request, gets the same instance,
            // so any state it keeps lasts as long as the container.
            builder.RegisterType<IdentityProviderConfigDiscoverer>()
                .As<IIdentityProviderConfigDiscoverer>()
                .InstancePerRootLifetimeScope();

            // Hooks the plugin into the host's database-initialization step.
            builder.RegisterType<GenericOidcDatabaseInitializer>()
                .As<IExecuteWhenDatabaseInitializes>()
                .InstancePerDependency();
            
            builder.RegisterType<GenericOidcPrincipalToUserResourceMapper>()
                .As<IGenericOidcPrincipalToUserResourceMapper>()
                .InstancePerDependency();
            
            builder.RegisterType<GenericOidcIdentityCreator>()
                .As<IGenericOidcIdentityCreator>()
                .InstancePerRootLifetimeScope();

            builder.RegisterType<GenericOidcConfigurationStore>()
                .As<IGenericOidcConfigurationStore>()
                .InstancePerDependency();

            // Exposed under two service types, but with a new instance per resolve, so a consumer
            // of one does not share an object with a consumer of the other.
            builder.RegisterType<GenericOidcConfigurationSettingsProvider>()
                .As<IGenericOidcConfigurationSettings>()
                .As<IConfigurationSettingsProvider>()
                .InstancePerDependency();

            builder.RegisterType<GenericOidcConfigureCommands>()
                .As<IContributeToConfigureCommand>()
                .InstancePerDependency();

            builder.RegisterType<GenericOidcAuthorizationEndpointUrlBuilder>()
                .As<IGenericOidcAuthorizationEndpointUrlBuilder>()
                .InstancePerDependency();

            builder.RegisterType<GenericOidcAuthTokenHandler>()
                .As<IGenericOidcAuthTokenHandler>()
                .InstancePerDependency();

            builder.RegisterType<GenericOidcHomeLinksContributor>()
                .As<IHomeLinksContributor>()
                .InstancePerDependency();

            builder.RegisterType<GenericOidcLoginParametersHandler>()
                .As<ICanHandleLoginParameters>()
                .InstancePerDependency();

            // Shared single instance, like the key retriever below that parses key JSON.
            builder.RegisterType<DefaultKeyJsonParser>()
                .As<IKeyJsonParser>()
                .InstancePerRootLifetimeScope();

            builder.RegisterType<GenericOidcKeyRetriever>()
                .As<IGenericOidcKeyRetriever>()
                .InstancePerRootLifetimeScope();

            builder.RegisterType<GenericOidcStaticContentFolders>()
                .As<IContributesStaticContentFolders>()
                .InstancePerDependency();

            // Registered as itself because the POST route on the authenticate URI in
            // GenericOidcApi is declared with this exact type.
            builder.RegisterType<GenericOidcUserAuthenticationAction>()
                .AsSelf()
                .InstancePerDependency();

            // Resolved for the GET callback on the redirect URI; see GenericOidcApi.
            builder.RegisterType<GenericOidcUserAuthenticatedPkceAction>()
                .AsSelf()
                .InstancePerDependency();

            // Resolved for the POST callback on the redirect URI.
            builder.RegisterType<GenericOidcUserAuthenticatedAction>()
                .AsSelf()
                .InstancePerDependency();

            // One class serves as the provider, CSS and JavaScript contributor, and identity user;
            // because it is per dependency, each consumer holds its own instance.
            builder.RegisterType<GenericOidcAuthenticationProvider>()
                .As<IAuthenticationProvider>()
                .As<IAuthenticationProviderWithGroupSupport>()
                .As<IContributesCSS>()
                .As<IContributesJavascript>()
                .As<IUseAuthenticationIdentities>()
                .AsSelf()
                .InstancePerDependency();

            // Injected into GenericOidcApi, which checks IsEnabled once when it is constructed.
            builder.RegisterType<GenericOidcFeatureToggle>()
                .AsSelf()
                .InstancePerDependency();
        }
    }

    /// <summary>
    /// Feature toggle for the generic OpenID Connect routes; because DefaultValue is true, the
    /// routes are on unless the toggle is set otherwise.
    /// </summary>
    public class GenericOidcFeatureToggle : EnvironmentVariableOnlyFeatureToggle
    {
        public override string Owner => "Cloud Authentication";
        /// <summary>
        /// Removal deadline taken from the shared significant-dates helper.
        /// </summary>
        public override Instant ToBeRemovedBy => FeatureToggleSignificantDates.EndOfQ1(2026);

        public override string FollowUp =>
            "Can be removed once we're confident the feature is working correctly. See the [pitch for this feature](https://docs.example/generic-oidc-pitch)";

        public override bool DefaultValue => true;
    }
}

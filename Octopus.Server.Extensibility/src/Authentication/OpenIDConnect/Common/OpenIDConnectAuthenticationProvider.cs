using System.Collections.Generic;
using System.Linq;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.Extensions;
using Octopus.Server.Extensibility.Authentication.Extensions.Identities;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Content;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common
{
    /// <summary>
    /// An OpenID Connect provider: in use only while it is switched on and its settings are
    /// complete; while they are not, each check logs why.
    /// </summary>
    public abstract class OpenIDConnectAuthenticationProvider<TStore> : IAuthenticationProviderWithGroupSupport, IContributesCSS, IContributesJavascript, IUseAuthenticationIdentities
        where TStore : IOpenIDConnectConfigurationStore
    {
        readonly ISystemLog log;

        protected OpenIDConnectAuthenticationProvider(ISystemLog log, TStore configurationStore)
        {
            this.log = log;
            ConfigurationStore = configurationStore;
        }

        protected TStore ConfigurationStore { get; }

        public abstract string IdentityProviderName { get; }

        public virtual string DisplayName => IdentityProviderName;

        /// <summary>
        /// Names this provider's route and its files (script, style sheet).
        /// </summary>
        public abstract string FilenamePrefix { get; }

        /// <summary>
        /// Where the browser posts to start a sign-in.
        /// </summary>
        public string AuthenticateUri => $"/api/users/authenticate/{FilenamePrefix}";

        public bool IsEnabled
        {
            get
            {
                if (!ConfigurationStore.GetIsEnabled())
                    return false;

                var reasons = ReasonsWhyConfigIsIncomplete().ToArray();
                if (reasons.Length == 0)
                    return true;

                log.Warn($"{IdentityProviderName} sign-in is enabled but cannot be used: {string.Join("; ", reasons)}");
                return false;
            }
        }

        protected abstract IEnumerable<string> ReasonsWhyConfigIsIncomplete();

        public IEnumerable<string> GetCSSUris()
        {
            yield return $"~/styles/{FilenamePrefix}.css";
        }

        public IEnumerable<string> GetJavascriptUris()
        {
            yield return $"~/areas/users/{FilenamePrefix}_auth_provider.js";
        }
    }
}

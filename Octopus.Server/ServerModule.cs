using Autofac;
using Octopus.Core;
using Octopus.Diagnostics;
using Octopus.Server.Authentication;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensions;
using Octopus.Server.Web;
using Octopus.Time;

namespace Octopus.Server;

/// <summary>
/// The start's registrations: the core services, then each part's module and extensions.
/// </summary>
class ServerModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<CoreModule>();
        builder.RegisterType<SystemLog>().As<ISystemLog>().SingleInstance();
        builder.RegisterType<Clock>().As<IClock>().SingleInstance();
        builder.RegisterType<Sleep>().As<ISleep>().SingleInstance();

        // Host services of the sign-in providers and of the routes that extensions add.
        builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
        builder.RegisterType<AuthCookieCreator>().As<IAuthCookieCreator>().SingleInstance();
        builder.RegisterType<InvalidLoginTracker>().As<IInvalidLoginTracker>().SingleInstance();
        builder.RegisterType<AuthenticationConfigurationStore>().As<IAuthenticationConfigurationStore>().SingleInstance();
        builder.RegisterType<UrlEncoder>().As<IUrlEncoder>().SingleInstance();
        builder.RegisterType<ApiActionModelBinder>().As<IApiActionModelBinder>().SingleInstance();

        Plugins.Register(builder, Plugins.FindModules());
    }
}

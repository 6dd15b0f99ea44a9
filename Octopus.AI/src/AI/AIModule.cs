/*
 * Autofac module that registers the AI plugins, two recovery agents, and factory delegates that
 * build a Semantic Kernel Kernel or an OpenAI ResponsesClient for a deployment name. Both
 * factories pick direct mode when the proxy configuration returns a non-empty direct deployment
 * name. In that case the endpoint and credentials come from OCTOPUS__AIClient__ environment
 * variables, and the deployment name passed in is replaced by the direct one. Otherwise they
 * target the AI proxy with a token from IAIProxyTokenProvider. Kernels also get a default
 * HttpClient with a retry and timeout policy. Proxy-mode clients carry
 * CorrelationIdPipelinePolicy, which copies a correlation ID tag from the current Activity chain
 * into a request header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Microsoft.SemanticKernel;
using Microsoft.SemanticKernel.Connectors.OpenAI;
using OpenAI.Responses;
using Polly;
using Serilog;
using Octopus.AI.Features.RecoveryAgent;
using Octopus.AI.Plugins;
using Octopus.Server.Extensibility.HostServices.AI;
using Azure.AI.OpenAI;
using Azure.Identity;
using OpenAI;
using System.ClientModel.Primitives;
using System.Diagnostics;

namespace Octopus.AI
{
    public class AIModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Scans the assembly that defines IAIPlugin and registers every type assignable to
            // IAIPlugin under its own concrete type. Each resolve gives a fresh instance, so
            // consumers ask for concrete plugin types.
            builder
                .RegisterAssemblyTypes(typeof(IAIPlugin).Assembly)
                .Where(t => t.IsAssignableTo<IAIPlugin>())
                .AsSelf()
                .InstancePerDependency();

            // The logger, token provider and configuration are resolved once, when the delegate
            // itself is resolved, and captured. Each call of the delegate then builds a new
            // Kernel, which in proxy mode includes fetching a new proxy token.
            builder.Register<Func<string, IAIPlugin[], Kernel>>(context =>
                {
                    var logger = context.Resolve<ILogger>();
                    var tokenProvider = context.Resolve<IAIProxyTokenProvider>();
                    var aiProxyConfiguration = context.Resolve<IAIProxyConfiguration>();

                    return (deploymentName, plugins) => CreateKernelWithPlugins(logger, tokenProvider, aiProxyConfiguration, deploymentName, plugins);
                })
                .InstancePerDependency();

            builder
                .RegisterType<RecoveryAgent>()
                .AsSelf()
                .InstancePerDependency();

            // Same pattern as the kernel factory: services are captured once, and every call
            // creates a new ResponsesClient.
            builder.Register<Func<string, ResponsesClient>>(context =>
                {
                    var logger = context.Resolve<ILogger>();
                    var tokenProvider = context.Resolve<IAIProxyTokenProvider>();
                    var aiProxyConfiguration = context.Resolve<IAIProxyConfiguration>();

                    return deploymentName => CreateResponsesClient(logger, tokenProvider, aiProxyConfiguration, deploymentName);
                })
                .InstancePerDependency();

            builder
                .RegisterType<RecoveryAgentAF>()
                .AsSelf()
                .InstancePerDependency();
        }

        private static Kernel CreateKernelWithPlugins(ILogger logger, IAIProxyTokenProvider tokenProvider, IAIProxyConfiguration aiProxyConfiguration, string deploymentName, IAIPlugin[] plugins)
        {
            var kernelBuilder = Kernel.CreateBuilder();
            
            // Configure enhanced retry policy for AI requests
            var maxRetryAttempts = int.TryParse(Environment.GetEnvironmentVariable("OCTOPUS__AIClient__MaxRetryAttempts"), out var maxRetries) ? maxRetries : 5;
            // Unset or non-numeric variables fall back to 5 retries with a 2-second base delay;
            // any parsed integer is used as it stands.
            var retryDelaySeconds = int.TryParse(Environment.GetEnvironmentVariable("OCTOPUS__AIClient__RetryDelaySeconds"), out var delaySeconds) ? delaySeconds : 2;
            
            // The default client, which the chat-completion connectors take from the kernel's
            // services, carries the retry policy.
            kernelBuilder.Services
                .AddHttpClient(Microsoft.Extensions.Options.Options.DefaultName)
                .AddStandardResilienceHandler(SpecifyRetryPolicy(logger, maxRetryAttempts, retryDelaySeconds));
            
            // A non-empty direct name wins over the deploymentName argument, which is then never
            // used for the kernel.
            var directDeploymentName = aiProxyConfiguration.GetDirectDeploymentName();

            if (!string.IsNullOrEmpty(directDeploymentName))
            {
                // Direct connection mode - bypass AI proxy
                ConfigureKernelWithDirectRequests(logger, directDeploymentName, kernelBuilder);
            }
            else
            {
                // AI proxy mode - use existing logic
                ConfigureKernelWithAIProxy(logger, tokenProvider, aiProxyConfiguration, deploymentName, kernelBuilder);
            }

            // Plugins are added after the chat connector. Build below fixes the service and plugin
            // set, so later changes to kernelBuilder do not reach the returned Kernel.
            RegisterPlugins(logger, plugins, kernelBuilder);

            logger.Information("AI Kernel configuration completed successfully");
            
            return kernelBuilder.Build();
        }

        private static ResponsesClient CreateResponsesClient(ILogger logger, IAIProxyTokenProvider tokenProvider, IAIProxyConfiguration aiProxyConfiguration, string deploymentName)
        {
            // Uses the same mode selection as CreateKernelWithPlugins, so kernels and response
            // clients always agree on direct or proxy mode.
            var directDeploymentName = aiProxyConfiguration.GetDirectDeploymentName();

            if (!string.IsNullOrEmpty(directDeploymentName))
            {
                // Direct connection mode - bypass AI proxy
                return CreateResponsesClientDirect(logger, directDeploymentName);
            }
            
            // AI proxy mode - use existing logic
            return CreateResponsesClientWithAIProxy(logger, tokenProvider, aiProxyConfiguration, deploymentName);
        }

        private static ResponsesClient CreateResponsesClientWithAIProxy(ILogger logger, IAIProxyTokenProvider tokenProvider, IAIProxyConfiguration aiProxyConfiguration, string deploymentName)
        {
            var proxyUrl = aiProxyConfiguration.GetProxyUrl();
            logger.Information("Configuring ResponsesClient for AI Proxy - Endpoint={OpenApiUri}, DeploymentName={DeploymentName}", proxyUrl, deploymentName);

            // The proxy token is fetched synchronously, blocking the calling thread without
            // cancellation, and stays fixed in the credential for the life of this client.
            var apiKeyCredentials = new System.ClientModel.ApiKeyCredential(tokenProvider.CreateToken(CancellationToken.None).GetAwaiter().GetResult());
            var openAIClientOptions = new OpenAIClientOptions
            {
                Endpoint = new Uri(proxyUrl)
            };
            
            // Add correlation ID pipeline policy to forward correlation ID from Activity chain
            openAIClientOptions.AddPolicy(new CorrelationIdPipelinePolicy(), PipelinePosition.PerCall);

            // Unlike the kernel path, this client is built from the options directly and gets no
            // HttpClient from a service collection.
            return new OpenAIClient(apiKeyCredentials, openAIClientOptions).GetResponsesClient();
        }

        private static ResponsesClient CreateResponsesClientDirect(ILogger logger, string deploymentName)
        {
            var openApiUri = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__OpenApiUri")
                            ?? throw new InvalidOperationException("OCTOPUS__AIClient__OpenApiUri environment variable is required for direct connection mode");

            var tenantId = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__TenantId");
            var clientId = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__ClientId");
            var clientSecret = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__ClientSecret");

            // All three Azure Identity values must be non-empty; if any one is missing or empty,
            // the code falls back to the API key path.
            if (!string.IsNullOrEmpty(tenantId) && !string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(clientSecret))
            {
                // Use Azure Identity for authentication
                logger.Information("Configuring ResponsesClient for direct Azure OpenAI connection with Azure Identity - Endpoint={OpenApiUri}, DeploymentName={DeploymentName}",
                    openApiUri, deploymentName);

                var credential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                return new AzureOpenAIClient(new Uri(openApiUri), credential).GetResponsesClient();
            }
            else
            {
                // Fall back to API key authentication
                var openApiKey = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__OpenApiKey")
                                ?? throw new InvalidOperationException("Either Azure Identity credentials (TenantId, ClientId, ClientSecret) or OCTOPUS__AIClient__OpenApiKey is required for direct connection mode");

                // Reached only when OCTOPUS__AIClient__OpenApiKey is set; an unset key throws
                // before this point, even if some Azure Identity values were given.
                logger.Information("Configuring ResponsesClient for direct Azure OpenAI connection with API Key - Endpoint={OpenApiUri}, DeploymentName={DeploymentName}",
                    openApiUri, deploymentName);

                var credentials = new System.ClientModel.ApiKeyCredential(openApiKey);
                var clientOptions = new OpenAIClientOptions
                {
                    Endpoint = new Uri(openApiUri)
                };

                return new OpenAIClient(credentials, clientOptions).GetResponsesClient();
            }
        }

        private static void RegisterPlugins(ILogger logger, IAIPlugin[] plugins, IKernelBuilder kernelBuilder)
        {
            // Logs the count and the runtime type names, for example "2 AI plugins:
            // DeploymentProcessAIPlugin, X".
            logger.Information("Registering {PluginCount} AI plugins: {PluginNames}", 
                plugins.Length, 
                string.Join(", ", plugins.Select(p => p.GetType().Name)));
                
            foreach (var plugin in plugins)
            {
                // Each plugin object's KernelFunction methods become functions the model can call.
                kernelBuilder.Plugins.AddFromObject(plugin);
            }
        }

        private static void ConfigureKernelWithAIProxy(ILogger logger, IAIProxyTokenProvider tokenProvider, IAIProxyConfiguration aiProxyConfiguration, string deploymentName, IKernelBuilder kernelBuilder)
        {
            var proxyUrl = aiProxyConfiguration.GetProxyUrl();
            logger.Information("Configuring kernel for AI Proxy - Endpoint={OpenApiUri}, DeploymentName={DeploymentName}", proxyUrl, deploymentName);

            var apiKeyCredentials = new System.ClientModel.ApiKeyCredential(tokenProvider.CreateToken(CancellationToken.None).GetAwaiter().GetResult());
            var openAIClientOptions = new OpenAIClientOptions
            {
                Endpoint = new Uri(proxyUrl)
            };
            
            // Add correlation ID pipeline policy to forward correlation ID from Activity chain
            openAIClientOptions.AddPolicy(new CorrelationIdPipelinePolicy(), PipelinePosition.PerCall);

            // The client brings its own transport, so it is made from the kernel's services and
            // given their default client, which carries the retry policy.
            kernelBuilder.Services.AddSingleton(services =>
            {
                // The transport can only be set here because IHttpClientFactory exists only once
                // the kernel's service provider is built. CreateClient with no name returns the
                // default client configured above. As a singleton, this factory runs at most once
                // per kernel.
                openAIClientOptions.Transport = new HttpClientPipelineTransport(services.GetRequiredService<IHttpClientFactory>().CreateClient());
                return new OpenAIClient(apiKeyCredentials, openAIClientOptions);
            });
            // Given only a model id, the connector takes the OpenAIClient registered just above
            // from the kernel's services.
            kernelBuilder.AddOpenAIChatCompletion(deploymentName);
        }

        private static void ConfigureKernelWithDirectRequests(ILogger logger, string deploymentName, IKernelBuilder kernelBuilder)
        {
            var openApiUri = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__OpenApiUri")
                            ?? throw new InvalidOperationException("OCTOPUS__AIClient__OpenApiUri environment variable is required for direct connection mode");

            var tenantId = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__TenantId");
            var clientId = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__ClientId");
            var clientSecret = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__ClientSecret");

            // Applies the same rule as the ResponsesClient path: all three Azure Identity values
            // must be non-empty, or the API key is required.
            if (!string.IsNullOrEmpty(tenantId) && !string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(clientSecret))
            {
                // Use Azure Identity for authentication
                logger.Information("Configuring kernel for direct Azure OpenAI connection with Azure Identity - Endpoint={OpenApiUri}, DeploymentName={DeploymentName}",
                    openApiUri, deploymentName);

                var credential = new ClientSecretCredential(tenantId, clientId, clientSecret);
                kernelBuilder.AddAzureOpenAIChatCompletion(deploymentName, openApiUri, credential);
            }
            else
            {
                // Fall back to API key authentication
                var openApiKey = Environment.GetEnvironmentVariable("OCTOPUS__AIClient__OpenApiKey")
                                ?? throw new InvalidOperationException("Either Azure Identity credentials (TenantId, ClientId, ClientSecret) or OCTOPUS__AIClient__OpenApiKey is required for direct connection mode");

                logger.Information("Configuring kernel for direct Azure OpenAI connection with API Key - Endpoint={OpenApiUri}, DeploymentName={DeploymentName}",
                    openApiUri, deploymentName);

                kernelBuilder.AddAzureOpenAIChatCompletion(deploymentName, openApiUri, openApiKey);
            }
        }

        private static Action<HttpStandardResilienceOptions> SpecifyRetryPolicy(ILogger logger, int maxRetryAttempts, int retryDelaySeconds)
        {
            return options =>
            {
                // Caps the whole call, including all retries and waits, at 120 seconds, whatever
                // the retry settings say.
                options.TotalRequestTimeout.Timeout = TimeSpan.FromSeconds(120);
                options.Retry.MaxRetryAttempts = maxRetryAttempts;
                // With the default 2-second delay, base waits grow as 2, 4, 8, 16, 32 seconds over
                // five retries. Jitter varies each wait, and MaxDelay caps any single wait at 60
                // seconds, for example once a larger configured delay doubles past it.
                options.Retry.BackoffType = DelayBackoffType.Exponential;
                options.Retry.Delay = TimeSpan.FromSeconds(retryDelaySeconds);
                options.Retry.UseJitter = true;
                options.Retry.MaxDelay = TimeSpan.FromSeconds(60);
                options.Retry.OnRetry = args =>
                {
                    // A thrown exception is logged with its stack and type name. Otherwise, for a
                    // retried HTTP response, only the status code is logged, for example 429 or
                    // 503.
                    if (args.Outcome.Exception != null)
                    {
                        logger.Warning(args.Outcome.Exception, 
                            "Retrying AI HTTP request after exception on attempt {AttemptNumber}/{MaxRetryAttempts}. Exception: {ExceptionType}",
                            args.AttemptNumber, maxRetryAttempts, args.Outcome.Exception.GetType().Name);
                    }
                    else if (args.Outcome.Result != null)
                    {
                        logger.Warning("Retrying AI HTTP request after HTTP {StatusCode} on attempt {AttemptNumber}/{MaxRetryAttempts}", 
                            (int)args.Outcome.Result.StatusCode, args.AttemptNumber, maxRetryAttempts);
                    }
                    // Logging is synchronous, so the callback finishes immediately and does not
                    // delay the retry.
                    return ValueTask.CompletedTask;
                };
            };
        }


    }

    /// <summary>
    /// Pipeline policy that forwards correlation ID from Activity chain to HTTP headers
    /// </summary>
    internal class CorrelationIdPipelinePolicy : PipelinePolicy
    {
        /// <summary>
        /// Header name sent on each outgoing proxy request that has a correlation ID available.
        /// </summary>
        private const string CorrelationIdHeader = "X-Correlation-Id";
        /// <summary>
        /// Activity tag read from the current Activity or the nearest ancestor that has it set.
        /// </summary>
        private const string CorrelationIdActivityTag = "octopus.correlation_id";
        
        /// <summary>
        /// The header is added before handing the message to the next policy, so later policies and
        /// the transport see it; the async path below does the same.
        /// </summary>
        public override void Process(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
        {
            AddCorrelationHeaders(message);
            ProcessNext(message, pipeline, currentIndex);
        }

        public override async ValueTask ProcessAsync(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
        {
            AddCorrelationHeaders(message);
            await ProcessNextAsync(message, pipeline, currentIndex);
        }

        private static void AddCorrelationHeaders(PipelineMessage message)
        {
            // Use GetCorrelationIdFromActivityChain
            var correlationId = GetCorrelationIdFromActivityChain();

            // If no Activity in the chain has the tag, the request goes out without the header
            // rather than with an empty one.
            if (correlationId != null)
            {
                // Set replaces any value already present under this header name.
                message.Request.Headers.Set(CorrelationIdHeader, correlationId);
            }
        }

        private static string GetCorrelationIdFromActivityChain()
        {
            var currentActivity = Activity.Current;
            
            // Walk up the Activity chain to find a correlation ID
            while (currentActivity != null)
            {
                // The tag value is converted with ToString, and an empty result counts as missing.
                // For example, if the current Activity has no tag but its parent has "abc", the
                // header is "abc".
                var tagValue = currentActivity.GetTagItem(CorrelationIdActivityTag)?.ToString();
                if (!string.IsNullOrEmpty(tagValue))
                {
                    return tagValue;
                }
                
                currentActivity = currentActivity.Parent;
            }
            
            return null;
        }
    }
}

/*
 * Builds configuration from an optional appsettings.json plus environment variables, registers the
 * application's services, and assembles the HTTP pipeline. ConfigureServices makes several choices
 * once, at startup: whether Prometheus metrics and a platform CPU collector are added, and whether
 * storage is Kubernetes-backed or file/memory-backed. Configure then sets up exception handling
 * and the health and metrics endpoints. It also initializes the health reporter with resolved
 * singletons and hooks Kestrel option changes. Finally it places TenantMiddleware ahead of
 * routing, authentication and authorization.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Serialization;
using Syteto.AgentController.Business.Helpers;
using Syteto.AgentController.Business.Helpers.Interfaces;
using Syteto.AgentController.Business.Managers;
using Syteto.AgentController.Business.Services;
using Syteto.AgentController.Business.Services.Clients;
using Syteto.AgentController.Business.Services.Clients.Interfaces;
using Syteto.AgentController.Business.Services.KestrelConfiguration;
using Syteto.AgentController.Business.Services.APIs;
using Syteto.AgentController.Business.Services.APIs.Interfaces;
using Syteto.AgentController.Business.Services.BackgroundServices;
using Syteto.AgentController.Business.Services.BackgroundServices.Interfaces;
using Syteto.AgentController.Business.Services.Interfaces;
using Syteto.AgentController.Business.Services.Metrics;
using Syteto.AgentController.Business.Config;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Prometheus;
using Syteto.AgentController.Business.Services.Storage;
using Syteto.AgentController.Business.Services.Storage.Interfaces;
using Syteto.AgentController.Business.Services.StateService;
using Syteto.AgentController.Business.Services.StateService.Interfaces;
using Syteto.AgentController.Business.Services.TokenService;
using Syteto.AgentController.Business.Services.TokenService.Interfaces;
using Syteto.Common.Services;
using Syteto.Common.Web;
using Serilog;
using Syteto.AgentController.Business.Services.PKI;
using Syteto.AgentController.Business.Services.PKI.Interfaces;
using Syteto.API.EdgeController.V1;
using Syteto.AgentController.Business.Helpers.AgentControllerHealth;

using Grpc.Net.Client;
using Grpc.Net.Client.Configuration;
using Grpc.Core;
using Prometheus.SystemMetrics;
using Prometheus.SystemMetrics.Collectors;
using System.Runtime.InteropServices;

namespace Syteto.AgentController
{
    public class Startup
    {
        /// <summary>
        /// Process-wide gauge created when the type loads. ConfigureServices sets the child
        /// labelled with the current version to 1, so the version is read from the label, not the
        /// value.
        /// </summary>
        public static readonly Gauge MetricGaugeVersion = Metrics.CreateGauge(
            "version", "Agent Controller version.",
            new GaugeConfiguration
            {
                LabelNames = new[] { "Version" }
            });
        /// <summary>
        /// The content root is the base path, so appsettings.json is looked up there. The file is
        /// optional and reloaded on change, and environment variables are added last, so they
        /// override keys the file also defines.
        /// </summary>
        public Startup(IWebHostEnvironment env)
        {
            Log.Debug("Startup class begins to register services.");

            Log.Debug("IWebHostEnvironment.EnvironmentName: {0}", env.EnvironmentName);
            Log.Debug("IWebHostEnvironment.ContentRootPath: {0}", env.ContentRootPath);

            var builder = new ConfigurationBuilder()
            .SetBasePath(env.ContentRootPath)
            .AddJsonFile("appsettings.json", true, true)
            .AddEnvironmentVariables();

            Configuration = builder.Build();
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IConfigAccessHelper, ConfigAccessHelper>();
            MetricGaugeVersion.WithLabels(HealthReporter.Version).Set(1);

            // Enums in controller JSON are written as their names instead of numbers.
            services.AddControllers()
                .AddJsonOptions(opt => 
                    {
                        opt.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                });

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new Microsoft.OpenApi.OpenApiInfo { Title = "Syteto.AgentController", Version = "v1" });
                c.EnableAnnotations();
            });
            services.AddHealthChecks();
            // ClaimTypeMap configuration required due to breaking changes in JSON .NET library
            // https://github.com/dotnet/aspnet-contrib/issues/812#issuecomment-1699821306
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
            // Both handlers' maps are cleared so inbound claim types keep the names they have in
            // the token (for example "sub" stays "sub"), whichever handler reads it.
            JsonWebTokenHandler.DefaultInboundClaimTypeMap.Clear();

            services.AddHttpClient();

            // Need to adjust the Client since we reach out to the SytetoUrlService during startup
            services.AddHttpClient("NoProxyClient", client =>
                {
                    // A 500 ms timeout makes a startup lookup through this client fail fast
                    // instead of stalling. The primary handler ignores any system proxy.
                    client.Timeout = TimeSpan.FromMilliseconds(500);
                })
                .ConfigurePrimaryHttpMessageHandler(() => new SocketsHttpHandler
                {
                    UseProxy = false
                });

            services.AddSingleton<SytetoUrlService>();

            services.AddSingleton<IAgentControllerHelper, AgentControllerHelper>();

            // Add TlsCertificateReportingService as a hosted service for internal PKI
            services.AddSingleton<TlsCertificateReportingService>();
            // The interface, the hosted service and the concrete registration all resolve one
            // instance. The object running in the background is therefore the same one other
            // services query.
            services.AddSingleton<ITlsCertificateReportingService>(svcProv => svcProv.GetRequiredService<TlsCertificateReportingService>());
            services.AddHostedService(svcProv => svcProv.GetRequiredService<TlsCertificateReportingService>());

            services.AddHostedService<ManagedTlsCertificateUpdater>();

            // Add gRPC service and its dependencies
            services.AddSingleton<IGrpcChannelWrapper>(serviceProvider =>
            {
                var urlService = serviceProvider.GetRequiredService<SytetoUrlService>();
                var agentControllerHelper = serviceProvider.GetRequiredService<IAgentControllerHelper>();
                var logger = serviceProvider.GetServices<ILogger<GrpcChannelWrapper>>().FirstOrDefault();

                // create a lambda function to get the Edge Channel URI so it can be used to create a new channel
                var edgeCtrlClusterUri = urlService.GetEdgeCtrl(agentControllerHelper.GetTenantId());

                return new GrpcChannelWrapper(
                    logger!,
                    () =>
                    {
                        // Runs each time the wrapper asks for a new channel, so the tenant id and
                        // Edge Controller URI are read again at that moment.
                        var edgeCtrlUri = urlService.GetEdgeCtrl(agentControllerHelper.GetTenantId());

                        // Idle connections still get keep-alive pings every 30 s, and a connection
                        // is dropped if a ping is unanswered within 5 s; connection attempts give
                        // up after 5 s.
                        var socketsHttpHandler = new SocketsHttpHandler
                        {
                            EnableMultipleHttp2Connections = true, // in .Net8, multiple http2 connections must be enabled at the channel creation
                            ConnectTimeout = TimeSpan.FromSeconds(5),
                            KeepAlivePingDelay = TimeSpan.FromSeconds(30),
                            KeepAlivePingTimeout = TimeSpan.FromSeconds(5),
                            KeepAlivePingPolicy = HttpKeepAlivePingPolicy.Always
                        };
                        // Variable names are compared ignoring case, so HTTPS_PROXY and
                        // https_proxy both count. When either is set, this handler property turns
                        // off gRPC client load balancing for the channel.
                        if (Environment.GetEnvironmentVariables().Keys.Cast<string>().Any(k => string.Equals(k, "HTTPS_PROXY", StringComparison.OrdinalIgnoreCase)))
                        {
                            socketsHttpHandler.Properties["__GrpcLoadBalancingDisabled"] = true;
                        }

                        // Default for every method: at most 3 attempts in total on Unavailable or
                        // Internal. The backoff ceiling is 1 s before the first retry and 1 × 1.5
                        // = 1.5 s before the second, capped at 3 s.
                        var retryPolicy = new MethodConfig
                        {
                            Names = { MethodName.Default },
                            RetryPolicy = new RetryPolicy
                            {
                                MaxAttempts = 3,
                                InitialBackoff = TimeSpan.FromSeconds(1),
                                MaxBackoff = TimeSpan.FromSeconds(3),
                                BackoffMultiplier = 1.5,
                                RetryableStatusCodes = { StatusCode.Unavailable, StatusCode.Internal }
                            }
                        };
                        // GetCommands gets no retries. gRPC prefers an exact method name over the
                        // default entry, so the order in MethodConfigs does not decide which
                        // policy applies.
                        var disableRetryPolicy = new MethodConfig
                        {
                            Names = { new MethodName { Service = "syteto.v1.AgentControllerCommander", Method = "GetCommands"} },
                            RetryPolicy = null
                        };
                        // The channel uses the URI read inside this lambda. edgeCtrlClusterUri is
                        // computed once when the singleton is built and is passed to the wrapper
                        // separately.
                        return GrpcChannel.ForAddress(edgeCtrlUri, new GrpcChannelOptions
                        {
                            HttpHandler = socketsHttpHandler,
                            ServiceConfig = new ServiceConfig
                            {
                                MethodConfigs = { disableRetryPolicy, retryPolicy}
                            }
                        });
                    },
                    edgeCtrlClusterUri);
            });

            // The generated client is built on the wrapper's CallInvoker rather than on a channel,
            // and as a singleton it keeps that invoker for the process lifetime.
            services.AddSingleton(serviceProvider =>
            {
                var grpcChannelWrapper = serviceProvider.GetRequiredService<IGrpcChannelWrapper>();
                return new AgentControllerCommander.AgentControllerCommanderClient(grpcChannelWrapper.CallInvoker);
            });

            // Prometheus metrics collection
            if (ConfigService.MetricsEnabled())
            {
                // Runs only when ConfigService.MetricsEnabled() is true; Configure checks the same
                // flag before exposing /metrics.
                services.AddSystemMetrics(false);

                // start a platform specific CPU usage collector
                // note: AddSystemMetricCollector doesn't support the overload that takes in a singleton.  But the LinuxCpuCollector has no external dependencies
                // so we don't need to bother with the singleton
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    services.AddSystemMetricCollector<LinuxCpuUsageCollector>();
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // On Windows, the library collector is wrapped with a logger and registered
                    // directly as ISystemMetricCollector; other platforms get no CPU collector
                    // here.
                    services.AddSingleton<ISystemMetricCollector>(sp =>
                        new SytetoWindowsCpuUsageCollector(new WindowsCpuUsageCollector(), sp.GetRequiredService<ILogger<SytetoWindowsCpuUsageCollector>>()));
                }

            }

            services.AddSingleton<IStateService, Business.Services.StateService.StateService>();

            services.AddSingleton<IKubernetesClient, KubernetesClient>();

            services.AddSingleton<IAWSClient, AwsClient>();
            services.AddSingleton<IAzureClient, AzureClient>();
            services.AddSingleton<ICloudDetector, CloudDetector>();
            services.AddSingleton<AttestationHelper>();
            services.AddSingleton<ICertificateService, CertificateService>();

            // Token Service
            services.AddSingleton<ITokenService, TokenService>();

            // API Services
            services.AddSingleton<IRegistrationService, RegistrationService>();

            // Register background services to check registration
            services.AddSingleton<IInstanceRegistrationService, InstanceRegistrationService>();

            services.AddSingleton<IEnvironmentService, EnvironmentService>();

            services.AddSingleton<WindowsServiceManager>();

            // for kubernetes storage
            if (!string.IsNullOrEmpty(KubernetesClient.GetServiceAccountToken()))
            {
                // A non-empty service account token selects the Kubernetes-backed persistence and
                // value storage; this is decided once, while services are registered.
                services.AddSingleton<IStoragePersistance, KubernetesPersistance>();
                services.AddSingleton<IValueStorage, KubernetesStorage>();

                Log.Logger.Information("Storage configuration selected: Kubernetes-based storage is enabled. Kubernetes Service Account was detected.");
            }
            else
            {
                services.AddSingleton<IStoragePersistance, LocalFilePersistance>();

                // The file-or-memory choice waits until IValueStorage is first resolved, because
                // it needs IAgentControllerHelper from the built container. A device code selects
                // FileStorage over the registered persistence; otherwise MemoryStorage is used.
                services.AddSingleton<IValueStorage>(sp =>
                {
                    if (!string.IsNullOrEmpty(sp.GetRequiredService<IAgentControllerHelper>().GetDeviceCode()))
                    {
                        Log.Logger.Information("Storage configuration selected: File-based storage is enabled. DeviceCode was detected.");
                        return new FileStorage(sp.GetRequiredService<IStoragePersistance>());
                    }
                    else
                    {
                        Log.Logger.Information("Storage configuration selected: Memory-based storage is enabled in attestation mode. Agent Controller Id was detected.");
                        return new MemoryStorage();
                    }
                });
            }

            services.AddTransient<IHttpContextAccessor, HttpContextAccessor>();
            services.AddTransient<IApiClient, ApiClient>();
            services.AddTransient<IAgentService, AgentService>();
            services.AddTransient<IAgentControllerService, AgentControllerService>();
            services.AddTransient<ITokenRequestService, TokenRequestService>();
            services.AddTransient<IKerberosClient, KerberosClient>();

            services.AddSingleton<AgentControllerMapper>();

            // Don't make these dependencies singletons. Understand them and explicitly use Singleton-lifetime instances
            // See: https://learn.microsoft.com/en-us/aspnet/core/fundamentals/dependency-injection?view=aspnetcore-8.0#service-lifetimes
            services.AddSingleton<IProxyStatsTracker, ProxyStatsTracker>();
            services.AddTransient<IAgentControllerCommanderClientWrapper, AgentControllerCommanderClientWrapper>();
            // This comes after the earlier singleton registration of the same interface. Resolving
            // one IKubernetesClient returns this last, transient registration, while resolving
            // IEnumerable<IKubernetesClient> yields both.
            services.AddTransient<IKubernetesClient, KubernetesClient>();

            // The value comes from the combined configuration, so a SYTETO_TENANT_ID environment
            // variable overrides the same key in appsettings.json.
            services.Configure<EdgeCommanderConfig>(config =>
            {
                config.TenantId = Configuration.GetValue<string>("SYTETO_TENANT_ID");
            });

            // Adds the Negotiate handler used by UseAuthentication in Configure.
            services.AddAuthentication().AddNegotiate();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public static void Configure(IApplicationBuilder app, IWebHostEnvironment env, IServiceProvider serviceProvider)
        {
            // Outside Development, an unhandled exception re-executes the request at
            // /Error/Error500 instead of showing the detailed page.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Error/Error500");
            }

            // Health requests are answered here, before TenantMiddleware, so /health responds even
            // when no tenant id is configured.
            app.UseHealthChecks("/health", AgentControllerHealthReporter.Options);

            if (ConfigService.MetricsEnabled()) {
                _ = app.UseHttpMetrics();
                // Like /health, /metrics is served before TenantMiddleware runs.
                _ = app.UseMetricServer("/metrics");
            }

            // Explicit initialization for singleton service instances
            AgentControllerHealthReporter.InitService(
                app.ApplicationServices.GetRequiredService<IStateService>(),
                app.ApplicationServices.GetRequiredService<IEnvironmentService>(),
                app.ApplicationServices.GetRequiredService<IGrpcChannelWrapper>(),
                app.ApplicationServices.GetRequiredService<ITokenService>(),
                app.ApplicationServices.GetRequiredService<ITlsCertificateReportingService>(),
                app.ApplicationServices.GetRequiredService<IProxyStatsTracker>(),
                app.ApplicationServices.GetRequiredService<IAgentControllerHelper>()
            );

            // Runtime configuration change of KeepAlive and Limits
            var kestrelOptionsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<KestrelServerOptions>>();
            var kestrelConfigHooks = app.ApplicationServices.GetService<IKestrelConfigHooks>();
            // Registered once, while Configure runs. Each later change to KestrelServerOptions
            // passes the new options, wrapped in KestrelServerOptionsWrapper, to the hooks.
            kestrelOptionsMonitor.OnChange(options =>
            {
                IKestrelServerOptionsWrapper kestrelServerOptionsWrapper = new KestrelServerOptionsWrapper(options);
                kestrelConfigHooks.ConfigureKestrelOnChange(kestrelServerOptionsWrapper);
            });

            // Runs before routing, so it sees every request that got this far, including unmatched
            // ones. It also sees the 401 or 404 status left by authorization and endpoints when
            // control returns.
            app.UseMiddleware<Middlewares.TenantMiddleware>();
            app.UseRouting();

            app.UseCookiePolicy();

            // Authentication must come before authorization so the user is set before policies are
            // checked. Both follow UseRouting so they can read the selected endpoint's metadata.
            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}

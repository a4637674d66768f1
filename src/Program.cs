using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
namespace Syteto.AgentController;

public static class Program
{
    public static void Main(string[] args)
    {
        //Bootstrap Logging
        //=====================
        // Initialize the static Serilog logger
        Log.Logger = EnvironmentLoggerFactory.Default().ForSerilog();
        // Initialize the ConfigService's logger for use in static methods
        // This logger is used for logging errors that occur in static methods of ConfigService.
        Business.Services.ConfigService.Logger = EnvironmentLoggerFactory.Default().ForMicrosoft();

        var version = Common.Web.HealthReporter.Version;
        Log.Logger.Information("Syteto Agent Controller v{AppVersion:l} starting.", version);

        // Log present or absent values, but don't log their actual values.
        var envLog = new EnvironmentLogging(EnvironmentLoggerFactory.Default().ForMicrosoft());
        // Runs before the host is built, so the environment summary is logged even if host
        // construction fails.
        envLog.LogEnvironmentVariables();

        // Writes kestrel log messages to the main log file
        new Syteto.AgentController.Business.Services.KestrelConfiguration.KestrelEventListener();

        // Build the host
        IHost host = CreateHostBuilder(args).Build();

        // These handlers are registered after Build, so a failure inside Build is not covered by
        // them.
        RegisterProcessExitLogging();
        RegisterHostLifetimeLogging(host);

        host.Run();    
    }

    // Last-resort visibility for unexpected shutdowns (e.g., SCM/kill paths that bypass host lifetime logs).
    private static void RegisterProcessExitLogging()
    {
        // Also fires on a normal exit. ExitCode is whatever Environment.ExitCode holds at that
        // moment.
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try
            {
                Log.Information("ProcessExit fired. ExitCode={ExitCode}", Environment.ExitCode);
                Log.CloseAndFlush();
            }
            catch
            {
                // Best-effort logging only; avoid masking the original shutdown path.
            }
        };
    }

    private static void RegisterHostLifetimeLogging(IHost host)
    {
        IHostApplicationLifetime? lifetime = host.Services.GetService<IHostApplicationLifetime>();
        // Without a lifetime service, only the ProcessExit handler reports shutdown.
        if (lifetime is null)
        {
            return;
        }
        lifetime.ApplicationStopping.Register(() =>
        {
            try
            {
                Log.Information("ApplicationStopping fired. ExitCode={ExitCode}", Environment.ExitCode);
            }
            catch
            {
                // Best-effort logging only
            }
        });
        lifetime.ApplicationStopped.Register(() =>
        {
            try
            {
                Log.Information("ApplicationStopped fired. ExitCode={ExitCode}", Environment.ExitCode);
                // This is the last host lifetime callback, so buffered events are flushed here.
                Log.CloseAndFlush();
            }
            catch
            {
                // Best-effort logging only
            }
        });
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        Log.Information("Current Directory: " + Environment.CurrentDirectory);

        // Initialize ConfigService before the KestrelConfiguration is built,
        // otherwise Kestrel will override some of the default configuration values.
        Business.Services.ConfigService.Initialize();
        // This standalone root is shared with DI and Kestrel below, so all three see the same
        // providers and any values set on them later.
        var configRootBuilder = new ConfigurationBuilder();

        // This gets us all of the kestrel configs, including the environment variables we
        // use in northbound certificate configuration.
        configRootBuilder.Add(new Business.Services.KestrelConfiguration.KestrelConfigurationSource());
        var configurationRoot = configRootBuilder.Build();

        // Get our provider out of the config so we can access it regardless of host builder timings.
        var kestrelProviderFromConfig = (Business.Services.KestrelConfiguration.KestrelConfigurationProvider)configurationRoot.Providers.First(p => p is Business.Services.KestrelConfiguration.KestrelConfigurationProvider);

        // Build a facility for accessing configuration changes, etc.
        var kestrelConfigHooks = new Business.Services.KestrelConfiguration.KestrelConfigHooks(EnvironmentLoggerFactory.Default().ForMicrosoft(), configurationRoot, kestrelProviderFromConfig, new Business.Helpers.ConfigAccessHelper());

        // Create the builder...
        var builder = Host.CreateDefaultBuilder(args)
            .UseContentRoot(Environment.CurrentDirectory)
            .UseSerilog()
            .ConfigureServices(services =>
            {
                // Values written via kestrelProvider.Set land in this same root, so resolved
                // consumers see them.
                services.AddSingleton<IConfigurationRoot>(configurationRoot);
                services.Configure<KestrelServerOptions>(configurationRoot.GetSection("Kestrel"));
                services.AddSingleton(kestrelConfigHooks);
                // The same instance is registered under both the concrete type and the interface,
                // so either one resolves the same hooks.
                services.AddSingleton<Business.Services.KestrelConfiguration.IKestrelConfigHooks>(kestrelConfigHooks);
            })
            .ConfigureAppConfiguration((_, _) =>
            {
                // Configure Kestrel HTTP port
                var kestrelProvider = (Business.Services.KestrelConfiguration.KestrelConfigurationProvider)configurationRoot.Providers.First(p => p is Business.Services.KestrelConfiguration.KestrelConfigurationProvider);
                kestrelProvider.Set("Kestrel:Endpoints:Http:Url", $"http://*:{Business.Services.ConfigService.GetPorts().Http}");

                // Optionally configure a Prometheus HTTP endpoint
                if (Business.Services.ConfigService.MetricsEnabled())
                {
                    // A separate endpoint name, so the metrics port listens alongside the main
                    // HTTP endpoint.
                    kestrelProvider.Set("Kestrel:Endpoints:HttpPrometheus:Url", $"http://*:{Business.Services.ConfigService.GetMetricPorts().Http}");
                }

                Log.Debug("IHostBuilder.ConfigureAppConfiguration was completed.");

            })
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.UseStartup<Startup>();
            })
            .ConfigureWebHost(webBuilder =>
            {
                webBuilder.ConfigureKestrel((_, options) =>
                {
                    var kestrelConfig = configurationRoot.GetSection("Kestrel");

                    // Configure Kestrel's listeners
                    options.Configure(kestrelConfig, reloadOnChange: true);

                    // Runs after the section is applied, so the hooks act on the endpoints
                    // configured from it.
                    kestrelConfigHooks.ConfigureKestrelIfCustomerManagedTlsEnabled(
                        new Business.Services.KestrelConfiguration.KestrelServerOptionsWrapper(options));
                });
            })
            // Launch the main app logic service asynchronously
            .ConfigureServices(service =>
            {
                // Hosted services start in registration order, so this one starts before the
                // monitor and health reporting.
                service.AddHostedService<Business.Services.BackgroundServices.ApplicationStartupService>();

            })
            .ConfigureServices(service =>
            {
                service.AddHostedService<Business.Services.BackgroundServices.KerberosAttestationCertificateExpirationMonitor>();

            })
            .ConfigureServices(service =>
            {
                service.AddHostedService<Business.Services.BackgroundServices.CloudHealthReportingService>();
            });

        // Configure Windows service hosting
        if (OperatingSystem.IsWindows())
        {
            // Has an effect only when the process runs under the Windows service control manager.
            builder.UseWindowsService(options =>
            {
                options.ServiceName = "selrara";
            });
            builder.ConfigureServices(services =>
            {
                // Registered last, so it starts after the other hosted services.
                services.AddHostedService<Business.Services.LifecycleHostedService>();
            });
        }

        return builder;
    }
}

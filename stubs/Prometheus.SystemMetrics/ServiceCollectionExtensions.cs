// Stand-in for the prometheus-net.SystemMetrics package, which the registry does not serve: only what Startup calls.
using Microsoft.Extensions.DependencyInjection;
using Prometheus.SystemMetrics.Collectors;
namespace Prometheus.SystemMetrics;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSystemMetrics(this IServiceCollection services, bool registerDefaultCollectors = true)
    {
        services.AddHostedService<SystemMetricsHostedService>();
        if (registerDefaultCollectors && OperatingSystem.IsLinux())
        {
            services.AddSystemMetricCollector<LinuxCpuUsageCollector>();
        }
        return services;
    }

    public static IServiceCollection AddSystemMetricCollector<T>(this IServiceCollection services) where T : class, ISystemMetricCollector =>
        services.AddSingleton<ISystemMetricCollector, T>();
}

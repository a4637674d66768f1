// Part of the stand-in for prometheus-net.SystemMetrics, which the registry does not serve: only what Startup calls.
using Microsoft.Extensions.DependencyInjection;
namespace Prometheus.SystemMetrics;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddSystemMetrics(this IServiceCollection services, bool registerDefaultCollectors) =>
        services.AddHostedService<SystemMetricsHostedService>();

    public static IServiceCollection AddSystemMetricCollector<T>(this IServiceCollection services) where T : class, ISystemMetricCollector =>
        services.AddSingleton<ISystemMetricCollector, T>();
}

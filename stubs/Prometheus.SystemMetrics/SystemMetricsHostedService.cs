// Part of the stand-in for prometheus-net.SystemMetrics (README.md).
using Microsoft.Extensions.Hosting;
namespace Prometheus.SystemMetrics;

internal class SystemMetricsHostedService : IHostedService
{
    private readonly IEnumerable<ISystemMetricCollector> _collectors;

    public SystemMetricsHostedService(IEnumerable<ISystemMetricCollector> collectors)
    {
        _collectors = collectors;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var factory = Metrics.WithCustomRegistry(Metrics.DefaultRegistry);
        foreach (var collector in _collectors)
        {
            collector.CreateMetrics(factory);
        }
        Metrics.DefaultRegistry.AddBeforeCollectCallback(() =>
        {
            foreach (var collector in _collectors)
            {
                collector.UpdateMetrics();
            }
        });
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}

// Part of the stand-in for prometheus-net.SystemMetrics (README.md).
namespace Prometheus.SystemMetrics.Collectors;

public abstract class CpuUsageCollector : ISystemMetricCollector
{
    private Gauge? _cpuUsage;
    private long _lastIdle;
    private long _lastTotal;

    public void CreateMetrics(IMetricFactory factory) =>
        _cpuUsage = factory.CreateGauge("system_cpu_usage_ratio", "Share of CPU time spent busy since the previous scrape (0 to 1).");

    public void UpdateMetrics()
    {
        var (idle, total) = ReadCpuTimes();
        if (total > _lastTotal)
        {
            _cpuUsage?.Set(1 - (double)(idle - _lastIdle) / (total - _lastTotal));
        }
        (_lastIdle, _lastTotal) = (idle, total);
    }

    protected abstract (long Idle, long Total) ReadCpuTimes();
}

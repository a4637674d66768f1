// Part of the stand-in for prometheus-net.SystemMetrics (README.md).
namespace Prometheus.SystemMetrics;

public interface ISystemMetricCollector
{
    void CreateMetrics(IMetricFactory factory);
    void UpdateMetrics();
}

namespace Prometheus.SystemMetrics;

public interface ISystemMetricCollector
{
    void CreateMetrics(IMetricFactory factory);
    void UpdateMetrics();
}

/*
 * Wraps the library's Windows CPU usage collector: metric creation passes straight through, while
 * any exception thrown during an update is logged as a warning and never reaches the caller.
 */
using Prometheus;
using Prometheus.SystemMetrics;
using Prometheus.SystemMetrics.Collectors;
namespace Syteto.AgentController.Business.Services.Metrics;

public class SytetoWindowsCpuUsageCollector : ISystemMetricCollector
{
    private readonly WindowsCpuUsageCollector _collector;
    private readonly ILogger<SytetoWindowsCpuUsageCollector> _logger;

    public SytetoWindowsCpuUsageCollector(WindowsCpuUsageCollector collector, ILogger<SytetoWindowsCpuUsageCollector> logger)
    {
        _collector = collector;
        _logger = logger;
    }

    public void CreateMetrics(IMetricFactory factory) => _collector.CreateMetrics(factory);

    /// <summary>
    /// A failed update is only logged, and each later call simply tries again.
    /// </summary>
    public void UpdateMetrics()
    {
        try
        {
            _collector.UpdateMetrics();
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to update the Windows CPU usage metrics.");
        }
    }
}

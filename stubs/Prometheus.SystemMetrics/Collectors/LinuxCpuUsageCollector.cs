// Part of the stand-in for prometheus-net.SystemMetrics (README.md).
namespace Prometheus.SystemMetrics.Collectors;

public class LinuxCpuUsageCollector : CpuUsageCollector
{
    protected override (long Idle, long Total) ReadCpuTimes()
    {
        // The first line of /proc/stat: "cpu user nice system idle iowait irq softirq steal ..."
        var times = File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
        return (times[3] + times[4], times.Sum());
    }
}

// Part of the stand-in for prometheus-net.SystemMetrics (README.md).
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace Prometheus.SystemMetrics.Collectors;

public class WindowsCpuUsageCollector : CpuUsageCollector
{
    protected override (long Idle, long Total) ReadCpuTimes()
    {
        // Kernel time includes idle time.
        if (!GetSystemTimes(out var idle, out var kernel, out var user))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
        return (idle, kernel + user);
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetSystemTimes(out long idleTime, out long kernelTime, out long userTime);
}

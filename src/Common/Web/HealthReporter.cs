/*
 * Reads the assembly's informational version once; if the attribute is missing, the first access
 * throws.
 */
using System.Reflection;
namespace Syteto.Common.Web;

public static class HealthReporter
{
    public static string Version { get; } =
        typeof(HealthReporter).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
}

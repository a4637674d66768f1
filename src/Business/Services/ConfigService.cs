/*
 * Holds process-wide settings read from environment variables, plus fixed HTTP and HTTPS port
 * pairs for the app and for metrics.
 */
namespace Syteto.AgentController.Business.Services;

public static class ConfigService
{
    public record Ports(int Http, int Https);

    private static bool _metricsEnabled;

    public static ILogger? Logger { get; set; }

    public static void Initialize()
    {
        var metricsEnabled = Environment.GetEnvironmentVariable("SYTETO_METRICS_ENABLED");
        // Reset first so that an unset or empty value leaves metrics off. For example, "True"
        // enables metrics, while "yes" logs a warning and leaves them off.
        _metricsEnabled = false;
        if (!string.IsNullOrEmpty(metricsEnabled) && !bool.TryParse(metricsEnabled, out _metricsEnabled))
        {
            // If Logger has not been set yet, the warning is dropped.
            Logger?.LogWarning("SYTETO_METRICS_ENABLED value '{Value}' is neither true nor false. Metrics are disabled.", metricsEnabled);
        }
    }

    public static bool MetricsEnabled() => _metricsEnabled;

    public static Ports GetPorts() => new(5000, 5443);

    public static Ports GetMetricPorts() => new(9090, 9443);

    public static string? HttpPortDisabled() => Environment.GetEnvironmentVariable("SYTETO_HTTP_PORT_DISABLED");
}

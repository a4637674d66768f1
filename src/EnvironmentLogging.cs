/*
 * Writes one Information line per known environment variable so a log shows how the agent was
 * configured. It also warns if a deprecated setting is still present. The three formatters read
 * each variable directly. They differ in how much they reveal: the full value, only whether the
 * variable is set, or only the file name of a path.
 */
using System.Runtime.InteropServices;
using Syteto.AgentController.Business.Services;
using Microsoft.Extensions.Logging;
namespace Syteto.AgentController;

public partial class EnvironmentLogging
{
    private ILogger _logger;

    public EnvironmentLogging(ILogger logger)
    {
        _logger = logger;
    }

    public void LogEnvironmentVariables()
    {
        _logger.LogInformation("Logging environment variables.");

        LogValue(FormatValue("SELRARA_ID"));
        LogValue(FormatValue("SYTETO_TENANT_ID"));
        LogValue(FormatValue("SYTETO_KERBEROS_ATTESTATION_ENABLED"));
        LogValue(FormatValue("SYTETO_LOG_LEVEL"));
        LogValue(FormatValue("SYTETO_METRICS_ENABLED"));
        LogValue(FormatValue("SYTETO_STACK_DOMAIN"));
        // Only presence is logged for the device code, never its value.
        LogValue(FormatPresence("SYTETO_DEVICE_CODE"));
        LogValue(FormatValue("SYTETO_MANAGED_TLS_HOSTNAME"));

        // For a path such as /etc/certs/server.pem, only "server.pem" is logged, so directory
        // layout stays out of the log.
        LogValue(FormatFileNameOrPresence("TLS_PEM_PATH"));
        LogValue(FormatFileNameOrPresence("TLS_KEY_PATH"));

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // This check runs only on Windows.
            LogValue(FormatPresence("SERVICE_LOGON_ACCOUNT"));
        }

        // Check if the user is using the deprecated environment variable
        if (ConfigService.HttpPortDisabled() != null)
        {
            // This warning fires whenever ConfigService.HttpPortDisabled() returns non-null.
            _logger.LogWarning("Environment variable SYTETO_HTTP_PORT_DISABLED is deprecated and is no longer supported.");
        }
    }

    void LogValue(string formattedValue)
    {
        Logs.LogValue(_logger, formattedValue);
    }

    static string FormatValue(string key)
    {
        var value = Environment.GetEnvironmentVariable(key);
        // An empty value is reported the same as an unset one: "KEY: Not Present".
        return string.IsNullOrEmpty(value) ? $"{key}: Not Present" : $"{key}: \"{value}\"";
    }

    static string FormatPresence(string key)
    {
        var value = Environment.GetEnvironmentVariable(key);
        return string.IsNullOrEmpty(value) ? $"{key}: Not Present" : $"{key}: Present";
    }

    static string FormatFileNameOrPresence(string key)
    {
        var value = Environment.GetEnvironmentVariable(key);
        return string.IsNullOrEmpty(value) ? $"{key}: Not Present" : $"{key}: \"{Path.GetFileName(value)}\"";
    }
    internal static partial class Logs
    {
        /// <summary>
        /// The logging call is source-generated with event id 1, and each line is prefixed with
        /// "ENV: ".
        /// </summary>
        [LoggerMessage(1, LogLevel.Information, "ENV: {Value}")]
        internal static partial void LogValue(ILogger logger, string value);
    }
}

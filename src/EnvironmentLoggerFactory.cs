/*
 * Resolves the agent's logging level from the SYTETO_LOG_LEVEL environment variable and hands out
 * Microsoft and Serilog loggers built at that level by an inner factory. The level is fixed once,
 * in the constructor. If parsing fails, the level falls back to Information and the failure
 * message is logged as a warning. Default() lazily creates one shared instance on first call and
 * returns it on every later call.
 */
using Syteto.AgentController.Business.Models;
using Microsoft.Extensions.Logging;
using Serilog.Events;
namespace Syteto.AgentController;

public class EnvironmentLoggerFactory
{
    private readonly ILoggerFactory _innerFactory;
    private readonly LogEventLevel _level;
    private static EnvironmentLoggerFactory? _default;

    /// <summary>
    /// The first caller creates the shared instance; every later call returns that same object.
    /// </summary>
    public static EnvironmentLoggerFactory Default() => _default ??= new();

    public LogEventLevel Level => _level;

    public EnvironmentLoggerFactory() : this(new LoggerFactory()) { }

    public EnvironmentLoggerFactory(ILoggerFactory innerFactory)
    {
        this._innerFactory = innerFactory;
        // _level must be assigned before ForMicrosoft() is called on either branch, because that
        // call builds the logger from _level. The fallback warning is therefore emitted at
        // Information level.
        var result = ParseSytetoLogLevelFromEnvironment();
        if (result.IsSuccess)
        {
            this._level = result.Data;
        }
        else
        {
            this._level = LogEventLevel.Information;
            ForMicrosoft().LogWarning(result.ErrorMessage);
        }
    }

    public ILogger ForMicrosoft()
    {
        return _innerFactory.ForMicrosoft(_level);
    }

    public Serilog.ILogger ForSerilog()
    {
        return _innerFactory.ForSerilog(_level);
    }

    public static Result<LogEventLevel> ParseSytetoLogLevelFromEnvironment()
    {
        var logLevelText = Environment.GetEnvironmentVariable("SYTETO_LOG_LEVEL");
        // Only an unset variable takes this branch. An empty string goes on to ParseSytetoLogLevel
        // and fails there.
        if (logLevelText is null) return Result<LogEventLevel>.Failure("SYTETO_LOG_LEVEL environment variable was not supplied. Defaulting to 'information' log level.");
        else return ParseSytetoLogLevel(logLevelText);
    }

    public static Result<LogEventLevel> ParseSytetoLogLevel(string logLevelText)
    {
        // For example, "WARN" is not an enum name, so TryParse fails, and the "warn" comparison
        // then maps it to Warning. "debug" parses directly as Debug.
        ArgumentNullException.ThrowIfNull(logLevelText);

        // Try built-in parse first. This handles correct names like "Information", "Warning", "Verbose", "Debug", "Error", "Fatal"...
        if (Enum.TryParse(logLevelText, ignoreCase: true, out LogEventLevel result)) return Result<LogEventLevel>.Success(result);
        // We have to manually handle the legacy "info" type log levels, to keep support for it.
        else if (logLevelText.Equals("info", StringComparison.OrdinalIgnoreCase)) return Result<LogEventLevel>.Success(LogEventLevel.Information);
        else if (logLevelText.Equals("warn", StringComparison.OrdinalIgnoreCase)) return Result<LogEventLevel>.Success(LogEventLevel.Warning);
        else if (logLevelText.Equals("trace", StringComparison.OrdinalIgnoreCase)) return Result<LogEventLevel>.Success(LogEventLevel.Verbose);
        // Any other text ends here. The caller decides what to fall back to; the constructor uses
        // Information.
        return Result<LogEventLevel>.Failure($"We were unable to resolve a valid log level for '{logLevelText}'. Defaulting to 'information' log level.");
    }
}

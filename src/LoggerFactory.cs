/*
 * Builds a Serilog logger for a requested level and caches it together with a Microsoft ILogger
 * that wraps it. Both are rebuilt only when the requested level changes. On Windows, output goes
 * to a size-rolled file. Elsewhere it goes to the console with log-context enrichment. Loggers
 * handed out earlier keep their old level after a rebuild.
 */
using Syteto.AgentController.Business.Helpers;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
namespace Syteto.AgentController;

public class LoggerFactory : ILoggerFactory
{
    private LogEventLevel _level;
    private Serilog.ILogger? _serilogLogger;
    private ILogger? _microsoftLogger;

    public ILogger ForMicrosoft(LogEventLevel logLevel)
    {
        MaybeRebuildLogger(logLevel);
        // The null-forgiving operator holds because MaybeRebuildLogger always leaves both fields
        // set.
        return _microsoftLogger!;
    }

    public Serilog.ILogger ForSerilog(LogEventLevel logLevel)
    {
        MaybeRebuildLogger(logLevel);
        return _serilogLogger!;
    }

    void MaybeRebuildLogger(LogEventLevel logLevel)
    {
        // A rebuild happens on first use, or whenever a different level is requested. Asking for
        // the same level again returns the cached pair.
        if (_serilogLogger is null || _microsoftLogger is null || _level != logLevel)
        {
            _level = logLevel;
            _serilogLogger = BuildLogger(logLevel).ForContext("SourceContext", "Syteto.AgentController");

            var serilogProvider = new SerilogLoggerProvider(_serilogLogger);
            // The category name matches the SourceContext set on the Serilog logger, so both
            // loggers tag events alike.
            _microsoftLogger = serilogProvider.CreateLogger("Syteto.AgentController");
        }
    }

    static Serilog.Core.Logger BuildLogger(LogEventLevel logLevel)
    {
        var config = new LoggerConfiguration();
    
        // Create the LoggingLevelSwitch
        var levelSwitch = new Serilog.Core.LoggingLevelSwitch(logLevel);

        // The file is Logs/log.txt under PathHelper.AgentControllerPath. It rolls at 10 MB, and 11
        // files are retained.
        if (OperatingSystem.IsWindows())
        {
            // Configure file logging sink
            // The file is rolled when the 10MB size limit is reached.
            config = config.WriteTo.File(
                path: Path.Combine(PathHelper.AgentControllerPath, "Logs", "log.txt"),
                restrictedToMinimumLevel: logLevel,
                outputTemplate: "{Timestamp:o} ({TenantId}) ({RequestId}) [{Level:u3}] ({SourceContext}) {Message} ({EventId}){NewLine}{Exception}",
                formatProvider: System.Globalization.CultureInfo.InvariantCulture,
                fileSizeLimitBytes: 10 * 1024 * 1024, // 10MB
                levelSwitch: null,
                buffered: false,
                shared: false,
                flushToDiskInterval: null,
                rollingInterval: RollingInterval.Infinite,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: 11,
                encoding: null,
                hooks: null,
                retainedFileTimeLimit: null);
        }
        else
        {
            // Configure enrichers
            config = config.Enrich.FromLogContext()
                .Enrich.WithProperty("Application", "Syteto.AgentController");

            // Configure console logging sink
            config = config.WriteTo.Console(
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                levelSwitch: null,
                outputTemplate: "{Timestamp:o} ({TenantId}) ({RequestId}) [{Level:u3}] ({SourceContext}) {Message} ({EventId}){NewLine}{Exception}",
                formatProvider: System.Globalization.CultureInfo.InvariantCulture);
        }
        // The console sink admits Verbose, so on non-Windows this switch is the only level filter.
        config = config.MinimumLevel.ControlledBy(levelSwitch);
        // For example, at Information (above Debug), sources under "Microsoft" are limited to
        // Warning and above. At Debug or Verbose, they log at the chosen level.
        if (levelSwitch.MinimumLevel > LogEventLevel.Debug)
        {
            config.MinimumLevel.Override("Microsoft", LogEventLevel.Warning);
        }
        return config.CreateLogger();
    }
}

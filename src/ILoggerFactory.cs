using Microsoft.Extensions.Logging;
using Serilog.Events;
using Serilog.Extensions.Logging;

using SerilogLogger = Serilog.ILogger;

namespace Syteto.AgentController
{
    /// <summary>
    /// Shares its name with Microsoft.Extensions.Logging.ILoggerFactory; files importing both
    /// namespaces must qualify which one they mean.
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Returns a Microsoft.Extensions logger.
        /// </summary>
        ILogger ForMicrosoft(LogEventLevel logLevel);

        /// <summary>
        /// Returns a Serilog logger.
        /// </summary>
        SerilogLogger ForSerilog(LogEventLevel logLevel);
    }
}

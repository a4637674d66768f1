/*
 * Forwards Kestrel's runtime events at Informational level and above to the Serilog logger,
 * mapping event levels to log levels.
 */
using System.Diagnostics.Tracing;
using Serilog;
using Serilog.Events;
namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

public class KestrelEventListener : EventListener
{
    protected override void OnEventSourceCreated(EventSource eventSource)
    {
        // Only Kestrel's source is enabled, so only its events reach OnEventWritten.
        if (eventSource.Name == "Microsoft-AspNetCore-Server-Kestrel")
        {
            EnableEvents(eventSource, EventLevel.Informational);
        }
    }

    protected override void OnEventWritten(EventWrittenEventArgs eventData)
    {
        // Critical and Error map to Error and Warning maps to Warning; everything else, including
        // Informational, maps to Information.
        var level = eventData.Level switch
        {
            EventLevel.Critical or EventLevel.Error => LogEventLevel.Error,
            EventLevel.Warning => LogEventLevel.Warning,
            _ => LogEventLevel.Information
        };
        // Logged as a Microsoft source, so the logger's Microsoft override keeps routine events out above Debug.
        Log.ForContext("SourceContext", "Microsoft.AspNetCore.Server.Kestrel")
            .Write(level, "Kestrel {EventName}: {Payload}", eventData.EventName, string.Join(", ", eventData.Payload ?? []));
    }
}

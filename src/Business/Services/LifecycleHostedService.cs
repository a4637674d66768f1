/*
 * Writes log messages when the host starts and stops, does no other work, and completes both steps
 * at once.
 */
namespace Syteto.AgentController.Business.Services;

public class LifecycleHostedService : IHostedService
{
    private readonly ILogger<LifecycleHostedService> _logger;

    public LifecycleHostedService(ILogger<LifecycleHostedService> logger)
    {
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Windows service started.");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called during host shutdown, so this message marks the start of stopping, not its end.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Windows service is stopping.");
        return Task.CompletedTask;
    }
}

/*
 * Registers the controller at startup and retries every ten seconds until EnsureRegistered returns
 * true or the host stops.
 */
namespace Syteto.AgentController.Business.Services.BackgroundServices;

public class ApplicationStartupService : BackgroundService
{
    private readonly IInstanceRegistrationService _instanceRegistrationService;
    private readonly ILogger<ApplicationStartupService> _logger;

    public ApplicationStartupService(IInstanceRegistrationService instanceRegistrationService, ILogger<ApplicationStartupService> logger)
    {
        _instanceRegistrationService = instanceRegistrationService;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Registering the Agent Controller with the cloud.");
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
        // The do-while makes the first attempt right away; the timer only delays retries.
        do
        {
            try
            {
                if (await _instanceRegistrationService.EnsureRegistered())
                {
                    // Returning ends this background service, so it never registers again later.
                    return;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed so that one network failure does not stop
                // the service; a false result just waits for the next tick.
                _logger.LogWarning(e, "Registration with the cloud failed; retrying in 10 seconds.");
            }
        } while (await timer.WaitForNextTickAsync(stoppingToken));
    }
}

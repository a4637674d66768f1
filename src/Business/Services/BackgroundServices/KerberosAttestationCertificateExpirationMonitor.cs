/*
 * Keeps a Kerberos attestation document in the shared state while attestation is enabled. It
 * checks once a minute and acts only after the controller is registered. A document that is
 * missing, or that expires within five minutes, is fetched again. If the fetch fails, a document
 * that has already expired is removed, while one that is still valid is kept.
 */
namespace Syteto.AgentController.Business.Services.BackgroundServices;

public class KerberosAttestationCertificateExpirationMonitor : BackgroundService
{
    private readonly IAgentControllerHelper _agentControllerHelper;
    private readonly IStateService _stateService;
    private readonly IKerberosClient _kerberosClient;
    private readonly ILogger<KerberosAttestationCertificateExpirationMonitor> _logger;

    public KerberosAttestationCertificateExpirationMonitor(IAgentControllerHelper agentControllerHelper, IStateService stateService,
        IKerberosClient kerberosClient, ILogger<KerberosAttestationCertificateExpirationMonitor> logger)
    {
        _agentControllerHelper = agentControllerHelper;
        _stateService = stateService;
        _kerberosClient = kerberosClient;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The setting is read only once, so if it is off at startup the loop never starts.
        if (!_agentControllerHelper.IsKerberosAttestationEnabled())
        {
            _logger.LogInformation("Kerberos attestation is disabled.");
            return;
        }
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(60));
        do
        {
            // Ticks before registration do nothing; the first fetch happens on the first tick
            // after Registered is set.
            if (_stateService.State == AgentControllerState.Registered)
            {
                await RefreshAttestationInfo();
            }
        } while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    private async Task RefreshAttestationInfo()
    {
        var attestationInfo = _stateService.GetKerberosAttestationInfo();
        // ToUniversalTime treats an Unspecified-kind expiry as local time. Example: at 10:00 UTC
        // an expiry of 10:06 is later than 10:05, so it is skipped; at 10:02 the limit is 10:07,
        // so it is fetched again.
        if (attestationInfo is not null && attestationInfo.CertificateExpiration.ToUniversalTime() > DateTime.UtcNow.AddMinutes(5))
        {
            return;
        }
        try
        {
            attestationInfo = await _kerberosClient.GetAttestationInfo();
            _stateService.SetKerberosAttestationInfo(attestationInfo);
            _logger.LogInformation("Kerberos attested document fetched; valid until {CertificateExpiration}.", attestationInfo.CertificateExpiration);
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to fetch the Kerberos attested document; an expired one is cleared.");
            // When the fetch throws, attestationInfo still holds the cached document; it is
            // cleared only once its expiry has passed.
            if (attestationInfo is not null && attestationInfo.CertificateExpiration.ToUniversalTime() <= DateTime.UtcNow)
            {
                _stateService.SetKerberosAttestationInfo(null);
            }
        }
    }
}

/*
 * Obtains and renews a TLS certificate for a configured hostname. Once a minute after
 * registration, it checks whether renewal is due. If so, it creates a key and a signing request,
 * has the cloud sign the request, writes both PEM files under the data folder and points Kestrel's
 * HTTPS endpoint at them. The current certificate is kept only in memory, so after a restart the
 * first registered tick requests a new one. Failed attempts are logged and retried on the next
 * tick.
 */
using Syteto.AgentController.Business.Helpers;
using Syteto.AgentController.Business.Services.KestrelConfiguration;
using Syteto.AgentController.Business.Services.PKI.Interfaces;
namespace Syteto.AgentController.Business.Services.BackgroundServices;

public class ManagedTlsCertificateUpdater : BackgroundService
{
    private readonly IAgentControllerHelper _agentControllerHelper;
    private readonly IStateService _stateService;
    private readonly ICertificateService _certificateService;
    private readonly IAgentControllerService _agentControllerService;
    private readonly IKestrelConfigHooks _kestrelConfigHooks;
    private readonly ILogger<ManagedTlsCertificateUpdater> _logger;
    private X509Certificate2? _certificate;

    public ManagedTlsCertificateUpdater(IAgentControllerHelper agentControllerHelper, IStateService stateService, ICertificateService certificateService,
        IAgentControllerService agentControllerService, IKestrelConfigHooks kestrelConfigHooks, ILogger<ManagedTlsCertificateUpdater> logger)
    {
        _agentControllerHelper = agentControllerHelper;
        _stateService = stateService;
        _certificateService = certificateService;
        _agentControllerService = agentControllerService;
        _kestrelConfigHooks = kestrelConfigHooks;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var hostname = _agentControllerHelper.GetManagedTlsHostname();
        // With no hostname configured, the feature stays off for the life of the process.
        if (hostname == string.Empty)
        {
            return;
        }
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(60));
        do
        {
            // continue inside a do-while jumps to the while condition, so skipped ticks still wait
            // for the timer.
            if (_stateService.State != AgentControllerState.Registered || !IsRenewalDue(_certificate, DateTime.UtcNow))
            {
                continue;
            }
            try
            {
                await UpdateCertificate(hostname);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Failed to obtain a managed TLS certificate for {Hostname}.", hostname);
            }
        } while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    /// <summary>
    /// Due once the last third of the validity period begins; for example, a 90-day certificate
    /// becomes due when 30 days remain. now must be UTC, because NotAfter is converted to UTC
    /// before the comparison.
    /// </summary>
    internal static bool IsRenewalDue(X509Certificate2? certificate, DateTime now) =>
        certificate is null || now > certificate.NotAfter.ToUniversalTime() - (certificate.NotAfter - certificate.NotBefore) / 3;

    private async Task UpdateCertificate(string hostname)
    {
        // Only the CSR is sent to the cloud; the private key PEM stays local and is written beside
        // the certificate.
        var (csrPem, keyPem) = _certificateService.CreateCertificateRequest(hostname);
        var certificatePem = await _agentControllerService.RequestManagedTlsCertificate(hostname, csrPem);
        // CreateDirectory also succeeds when the folder already exists, and its result supplies
        // the full path.
        var tlsPath = Directory.CreateDirectory(Path.Combine(PathHelper.AgentControllerPath, "tls")).FullName;
        var certificatePath = Path.Combine(tlsPath, "managed.crt");
        var keyPath = Path.Combine(tlsPath, "managed.key");
        await File.WriteAllTextAsync(certificatePath, certificatePem);
        await File.WriteAllTextAsync(keyPath, keyPem);
        // Set only after both files are written, so a failure before this point keeps the old
        // certificate in memory and the next tick retries.
        _certificate = X509Certificate2.CreateFromPem(certificatePem);
        _logger.LogInformation("Managed TLS certificate for {Hostname} obtained; valid until {NotAfter}.", hostname, _certificate.NotAfter);
        // Kestrel is switched last, once the files exist, because the hook points configuration at
        // these paths.
        _kestrelConfigHooks.UseManagedTlsCertificate(certificatePath, keyPath);
    }
}

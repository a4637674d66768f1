/*
 * Adjusts Kestrel at three points: when options are first built, when they are rebuilt after a
 * configuration change, and when a managed certificate arrives. Later rebuilds copy only timeouts
 * and connection limits onto the first, live options instead of replacing them. Switching to a
 * managed certificate writes endpoint keys into the in-memory provider and then reloads the
 * configuration root.
 */
namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

public class KestrelConfigHooks : IKestrelConfigHooks
{
    private readonly ILogger _logger;
    private readonly IConfigurationRoot _configurationRoot;
    private readonly KestrelConfigurationProvider _kestrelConfigurationProvider;
    private readonly IConfigAccessHelper _configAccessHelper;
    private IKestrelServerOptionsWrapper? _liveOptions;

    public KestrelConfigHooks(ILogger logger, IConfigurationRoot configurationRoot, KestrelConfigurationProvider kestrelConfigurationProvider, IConfigAccessHelper configAccessHelper)
    {
        _logger = logger;
        _configurationRoot = configurationRoot;
        _kestrelConfigurationProvider = kestrelConfigurationProvider;
        _configAccessHelper = configAccessHelper;
    }

    public void ConfigureKestrelIfCustomerManagedTlsEnabled(IKestrelServerOptionsWrapper options)
    {
        // The first options built are the ones Kestrel runs with; later ones come from configuration changes.
        _liveOptions ??= options;
        var pemPath = _configAccessHelper.GetValue("TLS_PEM_PATH");
        var keyPath = _configAccessHelper.GetValue("TLS_KEY_PATH");
        // Both paths are required; if either is missing, HTTPS defaults are left untouched.
        if (string.IsNullOrEmpty(pemPath) || string.IsNullOrEmpty(keyPath))
        {
            return;
        }
        _logger.LogInformation("Customer-managed TLS is enabled with certificate {Certificate}.", Path.GetFileName(pemPath));
        // The lambda runs when Kestrel applies HTTPS defaults, so the PEM files are read at that
        // point and a bad path fails then, not here.
        options.ConfigureHttpsDefaults(o => o.ServerCertificate = X509Certificate2.CreateFromPemFile(pemPath, keyPath));
    }

    public void ConfigureKestrelOnChange(IKestrelServerOptionsWrapper options)
    {
        // Nothing to update before the first options have been built.
        if (_liveOptions is null)
        {
            return;
        }
        // Only these five limits are copied; other changed settings do not reach the running
        // server through this hook.
        var live = _liveOptions.Limits;
        live.KeepAliveTimeout = options.Limits.KeepAliveTimeout;
        live.RequestHeadersTimeout = options.Limits.RequestHeadersTimeout;
        live.MaxConcurrentConnections = options.Limits.MaxConcurrentConnections;
        live.MaxConcurrentUpgradedConnections = options.Limits.MaxConcurrentUpgradedConnections;
        live.MaxRequestBodySize = options.Limits.MaxRequestBodySize;
        _logger.LogInformation("Kestrel limits were updated from the changed configuration.");
    }

    public void UseManagedTlsCertificate(string certificatePath, string keyPath)
    {
        _kestrelConfigurationProvider.Set("Kestrel:Endpoints:Https:Url", $"https://*:{ConfigService.GetPorts().Https}");
        _kestrelConfigurationProvider.Set("Kestrel:Endpoints:Https:Certificate:Path", certificatePath);
        _kestrelConfigurationProvider.Set("Kestrel:Endpoints:Https:Certificate:KeyPath", keyPath);
        _logger.LogInformation("HTTPS now uses the managed TLS certificate {Certificate}.", certificatePath);
        // Reload calls Load on every provider and signals the change; the provider's Load only
        // adds keys, so the values set above survive it.
        _configurationRoot.Reload();
    }
}

/*
 * Adapts KestrelServerOptions to the narrow options interface, passing limits and HTTPS defaults
 * straight through so that changes reach the wrapped options.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

public class KestrelServerOptionsWrapper : IKestrelServerOptionsWrapper
{
    private readonly KestrelServerOptions _options;

    public KestrelServerOptionsWrapper(KestrelServerOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// Returns the wrapped options' own limits object, so writes made through it land on the
    /// server's options.
    /// </summary>
    public KestrelServerLimits Limits => _options.Limits;

    public void ConfigureHttpsDefaults(Action<HttpsConnectionAdapterOptions> configureOptions) => _options.ConfigureHttpsDefaults(configureOptions);
}

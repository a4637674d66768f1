/*
 * Narrow view of Kestrel server options that exposes only the limits and HTTPS defaults the hooks
 * need.
 */
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

public interface IKestrelServerOptionsWrapper
{
    KestrelServerLimits Limits { get; }
    void ConfigureHttpsDefaults(Action<HttpsConnectionAdapterOptions> configureOptions);
}

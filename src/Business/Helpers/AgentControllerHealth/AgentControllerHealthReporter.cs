/*
 * Builds the health-check response as JSON gathered from services kept in static fields.
 * InitService must run before the health endpoint or CreateReport is used, because every field
 * starts as a null-forgiven null and any earlier read throws a NullReferenceException. The
 * registration state sets both the HTTP status code and the Status text in the report. The report
 * adds the version, tenant, environment, edge controller URI, token expiry, the reported TLS
 * certificate and the proxy counters.
 */
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Syteto.AgentController.Business.Services.Interfaces;
using Syteto.Common.Web;
namespace Syteto.AgentController.Business.Helpers.AgentControllerHealth;

public static class AgentControllerHealthReporter
{
    /// <summary>
    /// Static because the static Options handler must reach them; only InitService assigns these
    /// fields.
    /// </summary>
    private static IStateService _stateService = null!;
    private static IEnvironmentService _environmentService = null!;
    private static IGrpcChannelWrapper _grpcChannelWrapper = null!;
    private static ITokenService _tokenService = null!;
    private static ITlsCertificateReportingService _tlsCertificateReportingService = null!;
    private static IProxyStatsTracker _proxyStatsTracker = null!;
    private static IAgentControllerHelper _agentControllerHelper = null!;

    public static HealthCheckOptions Options { get; } = new()
    {
        ResponseWriter = (context, _) =>
        {
            // Registered gives 200; any other state, which here means Unregistered, gives 503.
            context.Response.StatusCode = _stateService.State == AgentControllerState.Registered
                ? StatusCodes.Status200OK
                : StatusCodes.Status503ServiceUnavailable;
            return context.Response.WriteAsJsonAsync(CreateReport());
        }
    };

    public static void InitService(IStateService stateService, IEnvironmentService environmentService, IGrpcChannelWrapper grpcChannelWrapper,
        ITokenService tokenService, ITlsCertificateReportingService tlsCertificateReportingService, IProxyStatsTracker proxyStatsTracker,
        IAgentControllerHelper agentControllerHelper)
    {
        _stateService = stateService;
        _environmentService = environmentService;
        _grpcChannelWrapper = grpcChannelWrapper;
        _tokenService = tokenService;
        _tlsCertificateReportingService = tlsCertificateReportingService;
        _proxyStatsTracker = proxyStatsTracker;
        _agentControllerHelper = agentControllerHelper;
    }

    public static object CreateReport()
    {
        // Read once into a local so the null check and the Subject and NotAfter reads all use the
        // same certificate.
        var certificate = _tlsCertificateReportingService.Certificate;
        // Anonymous type property names become the JSON keys; TlsCertificate is null when no
        // certificate is reported, and ProxyStats nests the four counters.
        return new
        {
            Status = _stateService.State == AgentControllerState.Registered ? "Healthy" : "Unhealthy",
            HealthReporter.Version,
            TenantId = _agentControllerHelper.GetTenantId(),
            State = _stateService.State.ToString(),
            Environment = _environmentService.GetEnvironmentName(),
            EdgeControllerUri = _grpcChannelWrapper.EdgeCtrlClusterUri,
            _tokenService.TokenExpiration,
            TlsCertificate = certificate is null ? null : new { certificate.Subject, certificate.NotAfter },
            ProxyStats = new
            {
                _proxyStatsTracker.TokensRequested,
                _proxyStatsTracker.TokensServed,
                _proxyStatsTracker.KerberosRequested,
                _proxyStatsTracker.KerberosAttested
            }
        };
    }
}

/*
 * Posts health reports, certificate details and managed certificate requests to the cloud API,
 * with an access token from ITokenService on each call.
 */
namespace Syteto.AgentController.Business.Services.APIs;

public class AgentControllerService : IAgentControllerService
{
    private readonly IApiClient _apiClient;
    private readonly ITokenService _tokenService;

    public AgentControllerService(IApiClient apiClient, ITokenService tokenService)
    {
        _apiClient = apiClient;
        _tokenService = tokenService;
    }

    public Task<GenericResponseDTO> ReportHealth(object report) => PostAsync<GenericResponseDTO>("api/v1/health", report);

    public Task<GenericResponseDTO> ReportTlsCertificate(object certificate) => PostAsync<GenericResponseDTO>("api/v1/tls-certificate", certificate);

    /// <summary>
    /// The body serializes as hostname and csrPem; the JSON string that comes back is used as the
    /// PEM certificate text.
    /// </summary>
    public Task<string> RequestManagedTlsCertificate(string hostname, string csrPem) =>
        PostAsync<string>("api/v1/managed-tls/certificate", new { hostname, csrPem });

    /// <summary>
    /// The token is fetched before each post, so any caching or refresh is up to ITokenService; an
    /// exception from either call reaches the caller.
    /// </summary>
    private async Task<T> PostAsync<T>(string path, object body) =>
        await _apiClient.PostAsync<T>(path, body, (await _tokenService.GetToken()).AccessToken);
}

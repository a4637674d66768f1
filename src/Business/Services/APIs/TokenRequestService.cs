namespace Syteto.AgentController.Business.Services.APIs;

/// <summary>
/// Trades a controller ID and secret for an access token through an unauthenticated post to the
/// token endpoint.
/// </summary>
public class TokenRequestService : ITokenRequestService
{
    private readonly IApiClient _apiClient;

    public TokenRequestService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public Task<AgentTokenDTO> RequestToken(string agentControllerId, string secret) =>
        _apiClient.PostAsync<AgentTokenDTO>("api/v1/token", new { agentControllerId, secret });
}

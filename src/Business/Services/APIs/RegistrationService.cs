/*
 * Exchanges a device code or controller ID, or both, for controller credentials by posting them to
 * the registration endpoint without an access token.
 */
namespace Syteto.AgentController.Business.Services.APIs;

public class RegistrationService : IRegistrationService
{
    private readonly IApiClient _apiClient;

    public RegistrationService(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public Task<AgentControllerCredentialsDTO> Register(string deviceCode, string agentControllerId) =>
        _apiClient.PostAsync<AgentControllerCredentialsDTO>("api/v1/register", new { deviceCode, agentControllerId });
}

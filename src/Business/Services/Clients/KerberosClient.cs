/*
 * Fetches the Kerberos attestation document with an authenticated GET, getting the access token
 * first; failures from either call reach the caller.
 */
namespace Syteto.AgentController.Business.Services.Clients;

public class KerberosClient : IKerberosClient
{
    private readonly IApiClient _apiClient;
    private readonly ITokenService _tokenService;

    public KerberosClient(IApiClient apiClient, ITokenService tokenService)
    {
        _apiClient = apiClient;
        _tokenService = tokenService;
    }

    public async Task<KerberosAttestationDTO> GetAttestationInfo() =>
        await _apiClient.GetAsync<KerberosAttestationDTO>("api/v1/attestation/kerberos", (await _tokenService.GetToken()).AccessToken);
}

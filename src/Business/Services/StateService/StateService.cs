/*
 * Holds the registration state and Kerberos attestation data in memory and gives out agent tokens
 * only while registered. GetAgentToken wraps every outcome in an ApiResponse: 503 when not
 * registered or when the token service throws, otherwise 200 with the token that ITokenService
 * returns, which the shown TokenService caches.
 */
using System.Net;
namespace Syteto.AgentController.Business.Services.StateService;

public class StateService : IStateService
{
    private readonly ITokenService _tokenService;
    private readonly ILogger<StateService> _logger;
    private KerberosAttestationDTO? _kerberosAttestationInfo;

    public StateService(ITokenService tokenService, ILogger<StateService> logger)
    {
        _tokenService = tokenService;
        _logger = logger;
    }

    /// <summary>
    /// The state starts as Unregistered, so token requests get 503 until SetState(Registered) is
    /// called.
    /// </summary>
    public AgentControllerState State { get; private set; } = AgentControllerState.Unregistered;

    public void SetState(AgentControllerState state)
    {
        State = state;
        _logger.LogInformation("Agent Controller state: {State}.", state);
    }

    public async Task<ApiResponse<AgentTokenDTO>> GetAgentToken()
    {
        if (State != AgentControllerState.Registered)
        {
            return Unavailable("Agent Controller is not registered.");
        }
        try
        {
            return new ApiResponse<AgentTokenDTO> { StatusCode = HttpStatusCode.OK, Result = await _tokenService.GetToken() };
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to get an agent token from the cloud.");
            // The exception's message is sent back to the caller as the error text.
            return Unavailable(e.Message);
        }
    }

    public KerberosAttestationDTO? GetKerberosAttestationInfo() => _kerberosAttestationInfo;

    public void SetKerberosAttestationInfo(KerberosAttestationDTO? attestationInfo)
    {
        _kerberosAttestationInfo = attestationInfo;
    }

    /// <summary>
    /// Builds the 503 response with Success false and Result left unset.
    /// </summary>
    private static ApiResponse<AgentTokenDTO> Unavailable(string message) => new()
    {
        StatusCode = HttpStatusCode.ServiceUnavailable,
        ErrorResult = new() { Success = false, Message = message }
    };
}

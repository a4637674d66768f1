/*
 * Caches one agent token in memory. It requests a new token, using the stored id and secret, when
 * none is held or when the held one expires within a minute.
 */
namespace Syteto.AgentController.Business.Services.TokenService;

public class TokenService : ITokenService
{
    private readonly ITokenRequestService _tokenRequestService;
    private readonly IValueStorage _storage;
    private AgentTokenDTO? _token;

    public TokenService(ITokenRequestService tokenRequestService, IValueStorage storage)
    {
        _tokenRequestService = tokenRequestService;
        _storage = storage;
    }

    public DateTime? TokenExpiration => _token?.ExpiresAt;

    public async Task<AgentTokenDTO> GetToken()
    {
        // Times are compared in UTC, and an Unspecified ExpiresAt counts as local time. A token
        // that expires at 12:00:30 is renewed from 11:59:30 on.
        if (_token is null || _token.ExpiresAt.ToUniversalTime() <= DateTime.UtcNow.AddMinutes(1))
        {
            _token = await _tokenRequestService.RequestToken(
                _storage.GetSensitiveValue("agent_controller_id"), _storage.GetSensitiveValue("agent_controller_secret"));
        }
        return _token;
    }
}

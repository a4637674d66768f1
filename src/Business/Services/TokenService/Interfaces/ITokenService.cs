/*
 * Contract for getting an agent token and the expiry of the cached one.
 */
namespace Syteto.AgentController.Business.Services.TokenService.Interfaces;

public interface ITokenService
{
    DateTime? TokenExpiration { get; }
    Task<AgentTokenDTO> GetToken();
}

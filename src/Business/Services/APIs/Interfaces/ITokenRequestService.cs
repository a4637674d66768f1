namespace Syteto.AgentController.Business.Services.APIs.Interfaces;

public interface ITokenRequestService
{
    Task<AgentTokenDTO> RequestToken(string agentControllerId, string secret);
}

namespace Syteto.AgentController.Business.Services.APIs.Interfaces;

public interface IRegistrationService
{
    Task<AgentControllerCredentialsDTO> Register(string deviceCode, string agentControllerId);
}

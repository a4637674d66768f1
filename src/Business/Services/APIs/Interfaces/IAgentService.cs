namespace Syteto.AgentController.Business.Services.APIs.Interfaces;

public interface IAgentService
{
}

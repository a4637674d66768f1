namespace Syteto.AgentController.Business.Services.Clients;

public class AgentControllerCommanderClientWrapper : IAgentControllerCommanderClientWrapper
{
}

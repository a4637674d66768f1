namespace Syteto.AgentController.Business.Services.Clients;

public class AzureClient : IAzureClient
{
}

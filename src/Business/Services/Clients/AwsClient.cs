namespace Syteto.AgentController.Business.Services.Clients;

public class AwsClient : IAWSClient
{
}

namespace Syteto.AgentController.Business.Services.APIs.Interfaces;

public interface IAgentControllerService
{
    Task<GenericResponseDTO> ReportHealth(object report);
    Task<GenericResponseDTO> ReportTlsCertificate(object certificate);
    Task<string> RequestManagedTlsCertificate(string hostname, string csrPem);
}

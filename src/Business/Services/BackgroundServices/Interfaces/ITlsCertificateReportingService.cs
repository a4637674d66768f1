namespace Syteto.AgentController.Business.Services.BackgroundServices.Interfaces;

public interface ITlsCertificateReportingService
{
    X509Certificate2? Certificate { get; }
}

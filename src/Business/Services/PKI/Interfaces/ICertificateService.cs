/*
 * Contract for building a host's signing request and key as PEM.
 */
namespace Syteto.AgentController.Business.Services.PKI.Interfaces;

public interface ICertificateService
{
    (string CsrPem, string KeyPem) CreateCertificateRequest(string hostname);
}

/*
 * Contract for fetching the current Kerberos attestation document.
 */
namespace Syteto.AgentController.Business.Services.Clients.Interfaces;

public interface IKerberosClient
{
    Task<KerberosAttestationDTO> GetAttestationInfo();
}

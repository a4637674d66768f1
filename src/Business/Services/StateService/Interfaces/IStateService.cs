/*
 * Contract for the registration state, agent tokens that depend on that state, and cached Kerberos
 * attestation data.
 */
namespace Syteto.AgentController.Business.Services.StateService.Interfaces;

public interface IStateService
{
    AgentControllerState State { get; }
    void SetState(AgentControllerState state);
    Task<ApiResponse<AgentTokenDTO>> GetAgentToken();
    KerberosAttestationDTO? GetKerberosAttestationInfo();
    void SetKerberosAttestationInfo(KerberosAttestationDTO? attestationInfo);
}

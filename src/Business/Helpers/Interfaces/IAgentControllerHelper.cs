/*
 * Contract for reading the controller's tenant, device, identity, hostname and attestation
 * settings.
 */
namespace Syteto.AgentController.Business.Helpers.Interfaces;

public interface IAgentControllerHelper
{
    string GetTenantId();
    string GetDeviceCode();
    string GetAgentControllerId();
    string GetManagedTlsHostname();
    bool IsKerberosAttestationEnabled();
}

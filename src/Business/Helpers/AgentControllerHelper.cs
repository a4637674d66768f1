/*
 * Reads the controller's identity and feature settings from named config values, turning a missing
 * value into an empty string.
 */
namespace Syteto.AgentController.Business.Helpers;

public class AgentControllerHelper : IAgentControllerHelper
{
    private readonly IConfigAccessHelper _configAccessHelper;

    public AgentControllerHelper(IConfigAccessHelper configAccessHelper)
    {
        _configAccessHelper = configAccessHelper;
    }

    public string GetTenantId() => _configAccessHelper.GetValue("SYTETO_TENANT_ID") ?? string.Empty;

    public string GetDeviceCode() => _configAccessHelper.GetValue("SYTETO_DEVICE_CODE") ?? string.Empty;

    public string GetAgentControllerId() => _configAccessHelper.GetValue("SELRARA_ID") ?? string.Empty;

    public string GetManagedTlsHostname() => _configAccessHelper.GetValue("SYTETO_MANAGED_TLS_HOSTNAME") ?? string.Empty;

    /// <summary>
    /// Only text that bool.TryParse accepts as true, such as "true" or "TRUE", enables attestation;
    /// unset or unparsable values give false.
    /// </summary>
    public bool IsKerberosAttestationEnabled() =>
        bool.TryParse(_configAccessHelper.GetValue("SYTETO_KERBEROS_ATTESTATION_ENABLED"), out var enabled) && enabled;
}

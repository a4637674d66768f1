/*
 * Makes sure the controller has credentials. It reuses an ID and secret already in sensitive
 * storage; otherwise it registers with the cloud using the device code or controller ID from
 * configuration and saves the credentials that come back. On either path it then sets the shared
 * state to Registered, which the health endpoint and the background workers check. It returns
 * false only when neither identifier is configured; errors from the registration call reach the
 * caller as exceptions.
 */
namespace Syteto.AgentController.Business.Services.BackgroundServices;

public class InstanceRegistrationService : IInstanceRegistrationService
{
    private readonly IValueStorage _storage;
    private readonly IRegistrationService _registrationService;
    private readonly IStateService _stateService;
    private readonly IAgentControllerHelper _agentControllerHelper;
    private readonly ILogger<InstanceRegistrationService> _logger;

    public InstanceRegistrationService(IValueStorage storage, IRegistrationService registrationService, IStateService stateService,
        IAgentControllerHelper agentControllerHelper, ILogger<InstanceRegistrationService> logger)
    {
        _storage = storage;
        _registrationService = registrationService;
        _stateService = stateService;
        _agentControllerHelper = agentControllerHelper;
        _logger = logger;
    }

    public async Task<bool> EnsureRegistered()
    {
        var storedId = _storage.GetSensitiveValue("agent_controller_id");
        // Both the ID and the secret must be stored; if either is empty the controller registers
        // again and overwrites both.
        if (storedId != string.Empty && _storage.GetSensitiveValue("agent_controller_secret") != string.Empty)
        {
            _logger.LogInformation("Agent Controller {AgentControllerId} is registered from storage.", storedId);
        }
        else
        {
            var deviceCode = _agentControllerHelper.GetDeviceCode();
            var agentControllerId = _agentControllerHelper.GetAgentControllerId();
            // Registration goes ahead when at least one identifier is set; for example, a device
            // code with no controller ID is sent with an empty agentControllerId.
            if (deviceCode == string.Empty && agentControllerId == string.Empty)
            {
                _logger.LogError("Neither SYTETO_DEVICE_CODE nor SELRARA_ID is set; the Agent Controller cannot register.");
                return false;
            }
            var credentials = await _registrationService.Register(deviceCode, agentControllerId);
            // Saved only after Register returns, so a failed call leaves storage unchanged and the
            // next retry registers again.
            _storage.SetSensitiveValue("agent_controller_id", credentials.AgentControllerId);
            _storage.SetSensitiveValue("agent_controller_secret", credentials.Secret);
            _logger.LogInformation("Agent Controller {AgentControllerId} registered with the cloud.", credentials.AgentControllerId);
        }
        // Reached by both the stored path and the new-registration path.
        _stateService.SetState(AgentControllerState.Registered);
        return true;
    }
}

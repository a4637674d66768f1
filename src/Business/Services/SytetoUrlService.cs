namespace Syteto.AgentController.Business.Services;

public class SytetoUrlService
{
    private readonly IConfigAccessHelper _configAccessHelper;

    public SytetoUrlService(IConfigAccessHelper configAccessHelper)
    {
        _configAccessHelper = configAccessHelper;
    }

    public string GetEdgeCtrl(string tenantId) => $"https://{_configAccessHelper.GetValue("SYTETO_STACK_DOMAIN")}/{tenantId}";
}

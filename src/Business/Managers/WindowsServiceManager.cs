namespace Syteto.AgentController.Business.Managers;

public class WindowsServiceManager
{
}

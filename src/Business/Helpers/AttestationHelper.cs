namespace Syteto.AgentController.Business.Helpers;

public class AttestationHelper
{
}

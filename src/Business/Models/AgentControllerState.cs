namespace Syteto.AgentController.Business.Models;

/// <summary>
/// The two registration states; the default value is Unregistered.
/// </summary>
public enum AgentControllerState
{
    Unregistered,
    Registered
}

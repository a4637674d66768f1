namespace Syteto.AgentController.Business.Services.BackgroundServices.Interfaces;

public interface IInstanceRegistrationService
{
    Task<bool> EnsureRegistered();
}

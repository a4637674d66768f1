/*
 * Contract for naming the environment the process runs in.
 */
namespace Syteto.AgentController.Business.Services.Interfaces;

public interface IEnvironmentService
{
    string GetEnvironmentName();
}

/*
 * Log event number for failures, in the 2000 series.
 */
namespace Syteto.AgentController.Business.Helpers.LogEvents.AgentController;

public enum ApiController
{
    Failure = 2001
}

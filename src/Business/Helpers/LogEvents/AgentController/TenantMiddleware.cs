/*
 * Log event numbers in the 1000 series for invocation and SSL failures.
 */
namespace Syteto.AgentController.Business.Helpers.LogEvents.AgentController;

public enum TenantMiddleware
{
    InvokeFailed = 1001,
    SSLExceptionOccurred = 1002
}

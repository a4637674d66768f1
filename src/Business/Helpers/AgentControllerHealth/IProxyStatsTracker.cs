/*
 * Contract for four request counters that callers read and advance, one increment method per
 * counter.
 */
namespace Syteto.AgentController.Business.Helpers.AgentControllerHealth;

public interface IProxyStatsTracker
{
    long TokensRequested { get; }
    long TokensServed { get; }
    long KerberosRequested { get; }
    long KerberosAttested { get; }
    void IncrementTokensRequested();
    void IncrementTokensServed();
    void IncrementKerberosRequested();
    void IncrementKerberosAttested();
}

/*
 * Implements the four counters with Interlocked operations, so concurrent requests can increment
 * and read them without locks.
 */
namespace Syteto.AgentController.Business.Helpers.AgentControllerHealth;

public class ProxyStatsTracker : IProxyStatsTracker
{
    /// <summary>
    /// Changed only through Interlocked calls, never by plain assignment.
    /// </summary>
    private long _tokensRequested;
    private long _tokensServed;
    private long _kerberosRequested;
    private long _kerberosAttested;

    /// <summary>
    /// Interlocked.Read gives an atomic 64-bit read even on 32-bit platforms, where a plain long
    /// read can tear.
    /// </summary>
    public long TokensRequested => Interlocked.Read(ref _tokensRequested);
    public long TokensServed => Interlocked.Read(ref _tokensServed);
    public long KerberosRequested => Interlocked.Read(ref _kerberosRequested);
    public long KerberosAttested => Interlocked.Read(ref _kerberosAttested);

    public void IncrementTokensRequested() => Interlocked.Increment(ref _tokensRequested);
    public void IncrementTokensServed() => Interlocked.Increment(ref _tokensServed);
    public void IncrementKerberosRequested() => Interlocked.Increment(ref _kerberosRequested);
    public void IncrementKerberosAttested() => Interlocked.Increment(ref _kerberosAttested);
}

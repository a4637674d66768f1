/*
 * Holds an optional tenant identifier as a settable configuration value.
 */
namespace Syteto.AgentController.Business.Config;

public class EdgeCommanderConfig
{
    public string? TenantId { get; set; }
}

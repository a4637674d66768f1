/*
 * Agent controller id and secret, both empty strings by default.
 */
namespace Syteto.Common.DTO.Agent;

public class AgentControllerCredentialsDTO
{
    public string AgentControllerId { get; set; } = string.Empty;
    public string Secret { get; set; } = string.Empty;
}

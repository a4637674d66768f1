/*
 * Access token and its expiry, which TokenService renews one minute early.
 */
namespace Syteto.Common.DTO.Agent;

public class AgentTokenDTO
{
    public string AccessToken { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}

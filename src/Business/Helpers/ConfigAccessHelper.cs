namespace Syteto.AgentController.Business.Helpers;

public class ConfigAccessHelper : IConfigAccessHelper
{
    /// <summary>
    /// Reads settings from process environment variables; unset names give null.
    /// </summary>
    public string? GetValue(string name) => Environment.GetEnvironmentVariable(name);
}

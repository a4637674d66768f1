/*
 * Supplies in-memory Kestrel endpoint settings; Load adds an HTTPS URL on the fixed HTTPS port
 * when both customer TLS paths are set, and never clears keys added later.
 */
namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

public class KestrelConfigurationProvider : ConfigurationProvider
{
    public override void Load()
    {
        if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TLS_PEM_PATH")) &&
            !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TLS_KEY_PATH")))
        {
            Data["Kestrel:Endpoints:Https:Url"] = $"https://*:{ConfigService.GetPorts().Https}";
        }
    }
}

namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

/// <summary>
/// Configuration source that creates a new Kestrel configuration provider when built.
/// </summary>
public class KestrelConfigurationSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => new KestrelConfigurationProvider();
}

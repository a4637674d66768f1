/*
 * Stores all values in one Kubernetes secret with a fixed name. A null read result loads as an
 * empty dictionary, and each save writes the whole dictionary.
 */
namespace Syteto.AgentController.Business.Services.Storage;

public class KubernetesPersistance : IStoragePersistance
{
    private const string SecretName = "syteto-agent-controller";
    private readonly IKubernetesClient _kubernetesClient;

    public KubernetesPersistance(IKubernetesClient kubernetesClient)
    {
        _kubernetesClient = kubernetesClient;
    }

    public Dictionary<string, string> Load() => _kubernetesClient.ReadSecret(SecretName) ?? new();

    public void Save(Dictionary<string, string> values) => _kubernetesClient.WriteSecret(SecretName, values);
}

/*
 * Contract for reading and writing named secrets as string dictionaries.
 */
namespace Syteto.AgentController.Business.Services.Clients.Interfaces;

public interface IKubernetesClient
{
    Dictionary<string, string>? ReadSecret(string name);
    void WriteSecret(string name, Dictionary<string, string> data);
}

/*
 * Adds nothing to FileStorage and only passes the persistence through.
 */
namespace Syteto.AgentController.Business.Services.Storage;

public class KubernetesStorage : FileStorage
{
    public KubernetesStorage(IStoragePersistance persistance) : base(persistance)
    {
    }
}

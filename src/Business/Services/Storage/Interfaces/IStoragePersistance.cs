/*
 * Contract for loading and saving the whole value dictionary at once.
 */
namespace Syteto.AgentController.Business.Services.Storage.Interfaces;

public interface IStoragePersistance
{
    Dictionary<string, string> Load();
    void Save(Dictionary<string, string> values);
}

/*
 * Keeps values in memory like MemoryStorage, loads them from the persistence at construction, and
 * writes the whole dictionary back after each set.
 */
namespace Syteto.AgentController.Business.Services.Storage;

public class FileStorage : MemoryStorage
{
    private readonly IStoragePersistance _persistance;

    public FileStorage(IStoragePersistance persistance) : base(persistance.Load())
    {
        _persistance = persistance;
    }

    public override void SetSensitiveValue(string key, string value)
    {
        base.SetSensitiveValue(key, value);
        _persistance.Save(_values);
    }
}

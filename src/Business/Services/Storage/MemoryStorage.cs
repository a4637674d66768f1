/*
 * Keeps values in a dictionary that subclasses reach through _values. A key that is absent reads
 * as an empty string, and setting an existing key overwrites its value.
 */
namespace Syteto.AgentController.Business.Services.Storage;

public class MemoryStorage : IValueStorage
{
    protected readonly Dictionary<string, string> _values;

    public MemoryStorage() : this(new Dictionary<string, string>())
    {
    }

    protected MemoryStorage(Dictionary<string, string> values)
    {
        _values = values;
    }

    public string GetSensitiveValue(string key) => _values.GetValueOrDefault(key, string.Empty);

    public virtual void SetSensitiveValue(string key, string value)
    {
        _values[key] = value;
    }
}

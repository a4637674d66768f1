/*
 * Contract for reading and writing string values by key.
 */
namespace Syteto.AgentController.Business.Services.Storage.Interfaces;

public interface IValueStorage
{
    string GetSensitiveValue(string key);
    void SetSensitiveValue(string key, string value);
}

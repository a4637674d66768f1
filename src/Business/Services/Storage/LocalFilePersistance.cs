/*
 * Stores values as JSON in storage.json under the agent controller directory. A missing file or a
 * JSON null loads as an empty dictionary, and saving creates the directory first, then overwrites
 * the file.
 */
using System.Text.Json;
using Syteto.AgentController.Business.Helpers;
namespace Syteto.AgentController.Business.Services.Storage;

public class LocalFilePersistance : IStoragePersistance
{
    private static string FilePath => Path.Combine(PathHelper.AgentControllerPath, "storage.json");

    public Dictionary<string, string> Load() =>
        File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new() : new();

    public void Save(Dictionary<string, string> values)
    {
        Directory.CreateDirectory(PathHelper.AgentControllerPath);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
    }
}

/*
 * Contract for looking up a named setting, null when absent.
 */
namespace Syteto.AgentController.Business.Helpers.Interfaces;

public interface IConfigAccessHelper
{
    string? GetValue(string name);
}

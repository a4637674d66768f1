/*
 * Contract for JSON POST and GET calls with bearer tokens.
 */
namespace Syteto.AgentController.Business.Services.Clients.Interfaces;

public interface IApiClient
{
    Task<T> PostAsync<T>(string path, object body, string? accessToken = null);
    Task<T> GetAsync<T>(string path, string accessToken);
}

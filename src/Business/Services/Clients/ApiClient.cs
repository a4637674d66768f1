/*
 * Sends JSON requests to the tenant's edge controller API and deserializes the JSON responses. The
 * base URL is resolved on each request from the tenant ID. A bearer token is added only when one
 * is given. Any non-success status throws HttpRequestException.
 */
using System.Net.Http.Headers;
namespace Syteto.AgentController.Business.Services.Clients;

public class ApiClient : IApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly SytetoUrlService _sytetoUrlService;
    private readonly IAgentControllerHelper _agentControllerHelper;

    public ApiClient(IHttpClientFactory httpClientFactory, SytetoUrlService sytetoUrlService, IAgentControllerHelper agentControllerHelper)
    {
        _httpClientFactory = httpClientFactory;
        _sytetoUrlService = sytetoUrlService;
        _agentControllerHelper = agentControllerHelper;
    }

    public Task<T> PostAsync<T>(string path, object body, string? accessToken = null) =>
        SendAsync<T>(HttpMethod.Post, path, accessToken, JsonContent.Create(body));

    public Task<T> GetAsync<T>(string path, string accessToken) => SendAsync<T>(HttpMethod.Get, path, accessToken, null);

    private async Task<T> SendAsync<T>(HttpMethod method, string path, string? accessToken, HttpContent? content)
    {
        // The tenant ID is read on every call, and path is appended after a slash, for example
        // base/api/v1/token.
        using var request = new HttpRequestMessage(method, $"{_sytetoUrlService.GetEdgeCtrl(_agentControllerHelper.GetTenantId())}/{path}") { Content = content };
        // Registration and token requests pass no token, so they are sent without an Authorization
        // header.
        if (accessToken is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }
        // A client is taken from the factory per call; disposing the response releases the
        // connection.
        using var response = await _httpClientFactory.CreateClient().SendAsync(request);
        response.EnsureSuccessStatusCode();
        // The body must be JSON that fits T; an empty or mismatched body throws during
        // deserialization.
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }
}

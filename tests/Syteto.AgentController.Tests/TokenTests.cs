using System.Net;

namespace Syteto.AgentController.Tests;

public class TokenTests
{
    [Fact]
    public async Task RegisteredControllerServesTheCloudTokenAndKeepsItsRegistrationAcrossRestarts()
    {
        Support.UseEnvironment(Support.Registering());
        await using var cloud = Support.Cloud();
        await using (var controller = Support.Controller(cloud))
        {
            var client = await Support.RegisteredProxy(controller);
            var token = await (await client.PostAsync("/api/token", null)).Content.ReadAsStringAsync();
            Assert.Contains("\"accessToken\":", token);
            Assert.Equal(token, await (await client.PostAsync("/api/token", null)).Content.ReadAsStringAsync());
            Assert.Contains("\"tokensServed\":2", await client.GetStringAsync("/health"));
        }
        await using var restarted = Support.Controller(cloud);
        var response = await restarted.CreateClient().SendAsync(new(HttpMethod.Post, "/api/token") { Headers = { { "X-Syteto-AgentProxy", "proxy-1" } } });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    [Fact]
    public async Task TokenNeedsTheProxyHeaderAndARegisteredController()
    {
        Support.UseEnvironment(Support.Registering("STUB_DEVICE_CODES=other-code"));
        await using var cloud = Support.Cloud();
        await using var controller = Support.Controller(cloud);
        var client = controller.CreateClient();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/token", null)).StatusCode);
        client.DefaultRequestHeaders.Add("X-Syteto-AgentProxy", "proxy-1");
        var response = await client.PostAsync("/api/token", null);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.Equal("""{"success":false,"message":"Agent Controller is not registered."}""", await response.Content.ReadAsStringAsync());
    }
}

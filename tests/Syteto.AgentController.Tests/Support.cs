global using CloudProgram = global::Program;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syteto.AgentController.Tests;

public static class Support
{
    public static readonly string StoragePath = Path.Combine(AppContext.BaseDirectory, "storage.json");

    public static void UseEnvironment(params string[] settings)
    {
        foreach (var name in Environment.GetEnvironmentVariables().Keys.Cast<string>()
            .Where(name => name.StartsWith("SYTETO_") || name.StartsWith("TLS_") || name.StartsWith("STUB_") || name is "SELRARA_ID" or "KUBECONFIG"))
        {
            Environment.SetEnvironmentVariable(name, null);
        }
        foreach (var setting in settings)
        {
            var parts = setting.Split('=', 2);
            Environment.SetEnvironmentVariable(parts[0], parts[1]);
        }
        File.Delete(StoragePath);
    }

    public static string[] Registering(params string[] settings) =>
        ["SYTETO_TENANT_ID=t1", "SYTETO_STACK_DOMAIN=localhost:5080", "SYTETO_DEVICE_CODE=code-1", "STUB_DEVICE_CODES=code-1", .. settings];

    public static WebApplicationFactory<CloudProgram> Cloud() =>
        new WebApplicationFactory<CloudProgram>().WithWebHostBuilder(builder => builder.ConfigureServices(services => services.AddFakeLogging()));

    public static WebApplicationFactory<Startup> Controller(WebApplicationFactory<CloudProgram>? cloud = null) =>
        new WebApplicationFactory<Startup>().WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
        {
            services.Configure<AuthenticationOptions>(options =>
                options.SchemeMap[NegotiateDefaults.AuthenticationScheme].HandlerType = typeof(TestNegotiateHandler));
            if (cloud is not null)
            {
                RouteToCloud(services, cloud);
            }
        }));

    // A client of an Agent Proxy, once the controller has registered.
    public static async Task<HttpClient> RegisteredProxy(WebApplicationFactory<Startup> controller)
    {
        var client = controller.CreateClient();
        client.DefaultRequestHeaders.Add("X-Syteto-AgentProxy", "proxy-1");
        await Eventually(async () => (await client.GetAsync("/health")).IsSuccessStatusCode);
        return client;
    }

    public static void RouteToCloud(IServiceCollection services, WebApplicationFactory<CloudProgram> cloud) =>
        services.ConfigureHttpClientDefaults(client => client.ConfigurePrimaryHttpMessageHandler(() => cloud.Server.CreateHandler()));

    public static bool CloudLogged(WebApplicationFactory<CloudProgram> cloud, string start) =>
        cloud.Services.GetFakeLogCollector().GetSnapshot().Any(record => record.Message.StartsWith(start));

    public static async Task<X509Certificate2?> ServedCertificate(string url)
    {
        X509Certificate2? served = null;
        using var client = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, certificate, _, _) => (served = new X509Certificate2(certificate!)) is not null
        });
        await client.GetAsync(url).ContinueWith(_ => { });
        return served;
    }

    public static async Task Eventually(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100; i++)
        {
            if (await condition())
            {
                return;
            }
            await Task.Delay(100);
        }
        Assert.Fail("The condition did not hold within 10 seconds.");
    }
}

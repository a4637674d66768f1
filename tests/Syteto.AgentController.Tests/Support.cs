global using CloudProgram = global::Program;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syteto.AgentController.Tests;

public static class Support
{
    private static readonly string[] Settings =
    [
        "SYTETO_TENANT_ID", "SYTETO_DEVICE_CODE", "SELRARA_ID", "SYTETO_STACK_DOMAIN", "SYTETO_METRICS_ENABLED",
        "SYTETO_KERBEROS_ATTESTATION_ENABLED", "SYTETO_MANAGED_TLS_HOSTNAME", "TLS_PEM_PATH", "TLS_KEY_PATH",
        "STUB_DEVICE_CODES", "STUB_AGENT_CONTROLLER_IDS", "KUBECONFIG"
    ];

    public static readonly string StoragePath = Path.Combine(AppContext.BaseDirectory, "storage.json");

    // Clears every setting and the stored credentials, then sets NAME=value pairs.
    public static void UseEnvironment(params string[] settings)
    {
        foreach (var name in Settings)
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

    public static void RouteToCloud(IServiceCollection services, WebApplicationFactory<CloudProgram> cloud) =>
        services.ConfigureHttpClientDefaults(client => client.ConfigurePrimaryHttpMessageHandler(() => cloud.Server.CreateHandler()));

    public static bool CloudLogged(WebApplicationFactory<CloudProgram> cloud, string start) =>
        cloud.Services.GetFakeLogCollector().GetSnapshot().Any(record => record.Message.StartsWith(start));

    public static async Task Eventually(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(await condition());
    }
}

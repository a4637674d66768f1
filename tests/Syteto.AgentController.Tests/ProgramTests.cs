using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Serilog.Events;

namespace Syteto.AgentController.Tests;

public class ProgramTests
{
    [Theory]
    [InlineData("warn", LogEventLevel.Warning)]
    [InlineData("loud", LogEventLevel.Information)]
    public void LogLevelComesFromTheEnvironment(string setting, LogEventLevel expected)
    {
        Support.UseEnvironment($"SYTETO_LOG_LEVEL={setting}");
        Assert.Equal(expected, new EnvironmentLoggerFactory().Level);
    }

    [Fact]
    public async Task TenantMiddlewareAnswersWithoutTenantAndForUnknownPaths()
    {
        Support.UseEnvironment();
        await using (var controller = Support.Controller())
        {
            var response = await controller.CreateClient().PostAsync("/api/token", null);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            Assert.Equal("""{"StatusCode":503,"Message":"Not Available."}""", await response.Content.ReadAsStringAsync());
        }
        Support.UseEnvironment("SYTETO_TENANT_ID=t1");
        await using (var controller = Support.Controller())
        {
            var response = await controller.CreateClient().GetAsync("/no-such-page");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal("""{"StatusCode":404,"Message":"Content Not Found."}""", await response.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task HealthIsUnhealthyWhileUnregistered()
    {
        Support.UseEnvironment("SYTETO_TENANT_ID=t1");
        await using var controller = Support.Controller();
        var response = await controller.CreateClient().GetAsync("/health");
        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.Contains("\"status\":\"Unhealthy\",", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task MetricsShowVersionCpuUsageAndTokenRequests()
    {
        Support.UseEnvironment("SYTETO_TENANT_ID=t1", "SYTETO_METRICS_ENABLED=true");
        await using var controller = Support.Controller();
        var client = controller.CreateClient();
        client.DefaultRequestHeaders.Add("X-Syteto-AgentProxy", "proxy-1");
        await client.PostAsync("/api/token", null);
        var metrics = await client.GetStringAsync("/metrics");
        Assert.Contains("version{Version=", metrics);
        Assert.Contains("system_cpu_usage_ratio ", metrics);
        Assert.Contains("selrara_proxy_token_requests_total{AgentControllerId=\"\",Result=\"failure\"}", metrics);
    }

    [Fact]
    public async Task CustomerCertificateServesHttpsBesideHttp()
    {
        using var key = ECDsa.Create();
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "tls.pem"), certificate.ExportCertificatePem());
        File.WriteAllText(Path.Combine(folder, "tls.key"), key.ExportPkcs8PrivateKeyPem());
        Support.UseEnvironment("SYTETO_TENANT_ID=t1", $"TLS_PEM_PATH={folder}/tls.pem", $"TLS_KEY_PATH={folder}/tls.key");

        using var host = Program.CreateHostBuilder([]).Build();
        await host.StartAsync();
        Assert.Equal(certificate.Thumbprint, (await Support.ServedCertificate("https://localhost:5443/health"))?.Thumbprint);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, (await new HttpClient().GetAsync("http://localhost:5000/health")).StatusCode);
        await host.StopAsync();
    }
}

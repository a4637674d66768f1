using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Syteto.AgentController.Business.Models;
using Syteto.AgentController.Business.Services.BackgroundServices;
using Syteto.AgentController.Business.Services.StateService.Interfaces;

namespace Syteto.AgentController.Tests;

public class ManagedTlsTests
{
    [Fact]
    public async Task ManagedCertificateFromTheCloudIsServedOverHttps()
    {
        Support.UseEnvironment(Support.Registering("SYTETO_MANAGED_TLS_HOSTNAME=localhost"));
        await using var cloud = Support.Cloud();
        using var host = Program.CreateHostBuilder([]).ConfigureServices(services => Support.RouteToCloud(services, cloud)).Build();
        await host.StartAsync();
        await Support.Eventually(() => Task.FromResult(host.Services.GetRequiredService<IStateService>().State == AgentControllerState.Registered));
        using var updater = ActivatorUtilities.CreateInstance<ManagedTlsCertificateUpdater>(host.Services);
        await updater.StartAsync(CancellationToken.None);

        await Support.Eventually(async () => (await Support.ServedCertificate("https://localhost:5443/health"))?.Issuer == "CN=Syteto Cloud Stand-in CA");
        var served = (await Support.ServedCertificate("https://localhost:5443/health"))!;
        Assert.Equal("CN=localhost", served.Subject);
        var certificatePath = host.Services.GetRequiredService<IConfigurationRoot>()["Kestrel:Endpoints:Https:Certificate:Path"]!;
        Assert.Equal(served.Thumbprint, X509Certificate2.CreateFromPem(File.ReadAllText(certificatePath)).Thumbprint);
        await host.StopAsync();
    }

    [Fact]
    public async Task CloudReceivesTheHealthReport()
    {
        Support.UseEnvironment(Support.Registering());
        await using var cloud = Support.Cloud();
        await using var controller = Support.Controller(cloud);
        await Support.RegisteredProxy(controller);
        using var reporting = ActivatorUtilities.CreateInstance<CloudHealthReportingService>(controller.Services);
        await reporting.StartAsync(CancellationToken.None);
        await Support.Eventually(() => Task.FromResult(Support.CloudLogged(cloud, "Health report from")));
    }

    [Fact]
    public void ManagedCertificateIsRenewedWithLessThanAThirdOfItsValidityLeft()
    {
        var notBefore = DateTime.UtcNow.Date;
        using var certificate = new CertificateRequest("CN=localhost", ECDsa.Create(), HashAlgorithmName.SHA256).CreateSelfSigned(notBefore, notBefore.AddDays(30));
        Assert.True(ManagedTlsCertificateUpdater.IsRenewalDue(null, notBefore));
        Assert.False(ManagedTlsCertificateUpdater.IsRenewalDue(certificate, notBefore.AddDays(19)));
        Assert.True(ManagedTlsCertificateUpdater.IsRenewalDue(certificate, notBefore.AddDays(21)));
    }
}

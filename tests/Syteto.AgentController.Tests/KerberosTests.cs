using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Syteto.AgentController.Business.Services.BackgroundServices;
using Syteto.AgentController.Business.Services.StateService.Interfaces;
using Syteto.Common.DTO.EdgeController.Attestation.Kerberos;

namespace Syteto.AgentController.Tests;

public class KerberosTests
{
    private static HttpRequestMessage Attestation(bool authenticated) => new(HttpMethod.Get, "/api/v1/attested-document/kerberos")
    {
        Headers = { Authorization = authenticated ? new AuthenticationHeaderValue("Negotiate", "test-ticket") : null }
    };

    [Fact]
    public async Task AuthenticatedProxyGetsTheDocumentTheCloudSigned()
    {
        Support.UseEnvironment(Support.Registering("SYTETO_KERBEROS_ATTESTATION_ENABLED=true"));
        await using var cloud = Support.Cloud();
        await using var controller = Support.Controller(cloud);
        var client = await Support.RegisteredProxy(controller);
        using var monitor = ActivatorUtilities.CreateInstance<KerberosAttestationCertificateExpirationMonitor>(controller.Services);
        await monitor.StartAsync(CancellationToken.None);
        await Support.Eventually(async () => (await client.SendAsync(Attestation(true))).IsSuccessStatusCode);

        var attestation = (await (await client.SendAsync(Attestation(true))).Content.ReadFromJsonAsync<KerberosAttestationDTO>())!;
        Assert.Contains("\"tenant\":\"t1\"", attestation.Document);
        Assert.NotEmpty(attestation.Signature);
        Assert.Contains("\"kerberosAttested\":2", await client.GetStringAsync("/health"));
    }

    [Fact]
    public async Task AttestedDocumentNeedsNegotiateCredentialsAndAFetchedDocument()
    {
        Support.UseEnvironment("SYTETO_TENANT_ID=t1");
        await using var controller = Support.Controller();
        var client = controller.CreateClient();
        var anonymous = await client.SendAsync(Attestation(false));
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        Assert.Equal("Negotiate", anonymous.Headers.WwwAuthenticate.ToString());
        Assert.Equal("""{"StatusCode":401,"Message":"Not Authorized."}""", await anonymous.Content.ReadAsStringAsync());
        var notReady = await client.SendAsync(Attestation(true));
        Assert.Equal(HttpStatusCode.ServiceUnavailable, notReady.StatusCode);
        Assert.Equal("""{"success":false,"message":"Agent Controller is not ready to attest yet."}""", await notReady.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task MonitorRenewsNearExpiryAndClearsAnExpiredDocumentItCannotRenew()
    {
        Support.UseEnvironment(Support.Registering("SYTETO_KERBEROS_ATTESTATION_ENABLED=true"));
        var cloud = Support.Cloud();
        await using var controller = Support.Controller(cloud);
        await Support.RegisteredProxy(controller);
        var state = controller.Services.GetRequiredService<IStateService>();
        state.SetKerberosAttestationInfo(new KerberosAttestationDTO { CertificateExpiration = DateTime.UtcNow.AddMinutes(4) });
        using (var monitor = ActivatorUtilities.CreateInstance<KerberosAttestationCertificateExpirationMonitor>(controller.Services))
        {
            await monitor.StartAsync(CancellationToken.None);
            await Support.Eventually(() => Task.FromResult(state.GetKerberosAttestationInfo()!.Document != ""));
        }
        await cloud.DisposeAsync();
        state.SetKerberosAttestationInfo(new KerberosAttestationDTO { CertificateExpiration = DateTime.UtcNow.AddMinutes(-1) });
        using var failing = ActivatorUtilities.CreateInstance<KerberosAttestationCertificateExpirationMonitor>(controller.Services);
        await failing.StartAsync(CancellationToken.None);
        await Support.Eventually(() => Task.FromResult(state.GetKerberosAttestationInfo() is null));
    }
}

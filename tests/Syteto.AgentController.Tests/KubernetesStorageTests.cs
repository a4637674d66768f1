using Microsoft.AspNetCore.Mvc.Testing;
using Syteto.AgentController.Business.Services.Clients;
using Syteto.AgentController.Business.Services.Storage;

namespace Syteto.AgentController.Tests;

public class KubernetesStorageTests
{
    [Fact]
    public async Task CredentialsAreKeptInTheKubernetesSecret()
    {
        Support.UseEnvironment();
        await using var kubernetes = new WebApplicationFactory<CloudProgram>();
        kubernetes.UseKestrel();
        kubernetes.StartServer();
        var kubeconfig = Path.GetTempFileName();
        File.WriteAllText(kubeconfig, """
            apiVersion: v1
            kind: Config
            clusters: [{name: stub, cluster: {server: "http://localhost:5081"}}]
            users: [{name: stub, user: {token: any}}]
            contexts: [{name: stub, context: {cluster: stub, user: stub, namespace: syteto}}]
            current-context: stub
            """);
        Environment.SetEnvironmentVariable("KUBECONFIG", kubeconfig);

        var storage = new KubernetesStorage(new KubernetesPersistance(new KubernetesClient()));
        storage.SetSensitiveValue("agent_controller_id", "ac-1");
        storage.SetSensitiveValue("agent_controller_secret", "s3cret");
        var restarted = new KubernetesStorage(new KubernetesPersistance(new KubernetesClient()));
        Assert.Equal("ac-1", restarted.GetSensitiveValue("agent_controller_id"));
        Assert.Equal("s3cret", restarted.GetSensitiveValue("agent_controller_secret"));
    }
}

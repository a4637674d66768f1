/*
 * Reads and writes secrets in the namespace of the current cluster configuration, converting
 * between UTF-8 strings and the byte values Kubernetes stores. Each call builds a fresh
 * connection, so calls share no client state. The static token check tells whether a service
 * account token is mounted.
 */
using System.Net;
using System.Text;
using k8s;
using k8s.Autorest;
using k8s.Models;
namespace Syteto.AgentController.Business.Services.Clients;

public class KubernetesClient : IKubernetesClient
{
    private const string ServiceAccountTokenPath = "/var/run/secrets/kubernetes.io/serviceaccount/token";

    /// <summary>
    /// Null when the token file is absent; the file's content is returned as is, even if it is
    /// empty.
    /// </summary>
    public static string? GetServiceAccountToken() =>
        File.Exists(ServiceAccountTokenPath) ? File.ReadAllText(ServiceAccountTokenPath) : null;

    public Dictionary<string, string>? ReadSecret(string name)
    {
        var (client, ns) = Connect();
        try
        {
            var secret = client.CoreV1.ReadNamespacedSecret(name, ns);
            // A secret with no data gives an empty dictionary and a missing secret gives null, so
            // callers can tell the two apart.
            return secret.Data?.ToDictionary(p => p.Key, p => Encoding.UTF8.GetString(p.Value)) ?? new();
        }
        catch (HttpOperationException e) when (e.Response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public void WriteSecret(string name, Dictionary<string, string> data)
    {
        var (client, ns) = Connect();
        // StringData takes plain text and leaves encoding to the API server.
        var secret = new V1Secret { Metadata = new V1ObjectMeta { Name = name }, StringData = data };
        try
        {
            // Replacing first and creating on 404 acts as an upsert; any other error reaches the
            // caller.
            client.CoreV1.ReplaceNamespacedSecret(secret, name, ns);
        }
        catch (HttpOperationException e) when (e.Response.StatusCode == HttpStatusCode.NotFound)
        {
            client.CoreV1.CreateNamespacedSecret(secret, ns);
        }
    }

    private static (Kubernetes Client, string Namespace) Connect()
    {
        var config = KubernetesClientConfiguration.BuildDefaultConfig();
        // The namespace falls back to "default" when the configuration names none.
        return (new Kubernetes(config), config.Namespace ?? "default");
    }
}

// Stand-in for the Syteto cloud (the edge controller's HTTPS API) and, on a second port, for the Kubernetes API's secrets.
// All state is in memory; see README.md.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
var caRequest = new CertificateRequest("CN=Syteto Cloud Stand-in CA", caKey, HashAlgorithmName.SHA256);
caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
var localhostName = new SubjectAlternativeNameBuilder();
localhostName.AddDnsName("localhost");
caRequest.CertificateExtensions.Add(localhostName.Build());
using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
File.WriteAllText("syteto-cloud.pem", ca.ExportCertificatePem());

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(options =>
{
    options.ListenLocalhost(5080, listen => listen.UseHttps(ca));
    options.ListenLocalhost(5081);
});
var app = builder.Build();

string[] Listed(string name) => (Environment.GetEnvironmentVariable(name) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
var unusedDeviceCodes = new ConcurrentDictionary<string, bool>(Listed("STUB_DEVICE_CODES").ToDictionary(code => code, _ => true));
var knownIds = Listed("STUB_AGENT_CONTROLLER_IDS");
var secrets = new ConcurrentDictionary<string, string>();
var tokens = new ConcurrentDictionary<string, (string Id, DateTime ExpiresAt)>();
var kubernetesSecrets = new ConcurrentDictionary<string, JsonObject>();

string NewRandom() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
string? Caller(HttpRequest request) =>
    request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") &&
    tokens.TryGetValue(header[7..], out var token) && token.ExpiresAt > DateTime.UtcNow ? token.Id : null;

app.MapPost("/{tenant}/api/v1/register", (string tenant, Registration registration) =>
{
    string id;
    if (!string.IsNullOrEmpty(registration.DeviceCode) && unusedDeviceCodes.TryRemove(registration.DeviceCode, out _))
        id = $"ac-{NewRandom()[..12]}";
    else if (knownIds.Contains(registration.AgentControllerId))
        id = registration.AgentControllerId!;
    else
        return Results.Unauthorized();
    var secret = secrets[id] = NewRandom();
    app.Logger.LogInformation("Tenant {Tenant}: registered agent controller {Id}.", tenant, id);
    return Results.Ok(new { agentControllerId = id, secret });
});

app.MapPost("/{tenant}/api/v1/token", (Credentials credentials) =>
{
    if (!secrets.TryGetValue(credentials.AgentControllerId, out var secret) || secret != credentials.Secret)
        return Results.Unauthorized();
    var accessToken = NewRandom();
    var expiresAt = DateTime.UtcNow.AddMinutes(15);
    tokens[accessToken] = (credentials.AgentControllerId, expiresAt);
    return Results.Ok(new { accessToken, expiresAt });
});

app.MapGet("/{tenant}/api/v1/attestation/kerberos", (string tenant, HttpRequest request) =>
{
    if (Caller(request) is not { } id)
        return Results.Unauthorized();
    var document = JsonSerializer.Serialize(new { agentControllerId = id, tenant, issuedAt = DateTime.UtcNow });
    var signature = Convert.ToBase64String(caKey.SignData(Encoding.UTF8.GetBytes(document), HashAlgorithmName.SHA256));
    return Results.Ok(new { document, signature, certificateExpiration = DateTime.UtcNow.AddHours(1) });
});

IResult Report(string kind, HttpRequest request, JsonElement report)
{
    if (Caller(request) is not { } id)
        return Results.Unauthorized();
    app.Logger.LogInformation("{Kind} report from {Id}: {Report}", kind, id, report.GetRawText());
    return Results.Ok(new { success = true, message = $"{kind} report received." });
}
app.MapPost("/{tenant}/api/v1/health", (HttpRequest request, JsonElement report) => Report("Health", request, report));
app.MapPost("/{tenant}/api/v1/tls-certificate", (HttpRequest request, JsonElement report) => Report("TLS certificate", request, report));

app.MapPost("/{tenant}/api/v1/managed-tls/certificate", (HttpRequest request, CertificateOrder order) =>
{
    if (Caller(request) is null)
        return Results.Unauthorized();
    var csr = CertificateRequest.LoadSigningRequestPem(order.CsrPem, HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions);
    using var certificate = csr.Create(ca, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(16));
    return Results.Ok(certificate.ExportCertificatePem());
});

// Kubernetes secrets: stringData is turned into base64 data, as the real API does.
IResult StoreSecret(string ns, string name, JsonObject secret)
{
    if (secret["data"] is not JsonObject)
        secret["data"] = new JsonObject();
    var data = secret["data"]!.AsObject();
    foreach (var (key, value) in secret["stringData"]?.AsObject() ?? [])
        data[key] = Convert.ToBase64String(Encoding.UTF8.GetBytes(value!.GetValue<string>()));
    secret.Remove("stringData");
    // The secret is stored as sent, without the uid, resourceVersion and creationTimestamp that
    // the Kubernetes API adds to its metadata.
    kubernetesSecrets[$"{ns}/{name}"] = secret;
    app.Logger.LogInformation("Kubernetes secret {Namespace}/{Name} stored.", ns, name);
    return Results.Json(secret);
}
var kubernetes = app.MapGroup("/api/v1/namespaces/{ns}/secrets");
// A missing secret gives a 404 with an empty body here, while the Kubernetes API returns a Status
// object in the body.
kubernetes.MapGet("/{name}", (string ns, string name) =>
    kubernetesSecrets.TryGetValue($"{ns}/{name}", out var secret) ? Results.Json(secret) : Results.NotFound());
// A POST for a name that already exists overwrites that secret here, while the Kubernetes API
// answers 409 Conflict. Only PUT checks whether the secret exists.
kubernetes.MapPost("", (string ns, JsonObject secret) => StoreSecret(ns, secret["metadata"]!["name"]!.GetValue<string>(), secret));
kubernetes.MapPut("/{name}", (string ns, string name, JsonObject secret) =>
    kubernetesSecrets.ContainsKey($"{ns}/{name}") ? StoreSecret(ns, name, secret) : Results.NotFound());

app.Run();

record Registration(string? DeviceCode, string? AgentControllerId);
record Credentials(string AgentControllerId, string Secret);
record CertificateOrder(string Hostname, string CsrPem);

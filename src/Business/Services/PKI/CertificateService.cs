/*
 * Makes a signing request for a host. A new P-256 ECDSA key signs a request whose subject common
 * name and only DNS alternative name are both the hostname, and the request and key are returned
 * as PEM.
 */
using System.Security.Cryptography;
using Syteto.AgentController.Business.Services.PKI.Interfaces;
namespace Syteto.AgentController.Business.Services.PKI;

public class CertificateService : ICertificateService
{
    public (string CsrPem, string KeyPem) CreateCertificateRequest(string hostname)
    {
        // The key object is disposed on return, so KeyPem is the only copy of the key.
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest($"CN={hostname}", key, HashAlgorithmName.SHA256);
        var subjectAlternativeNames = new SubjectAlternativeNameBuilder();
        subjectAlternativeNames.AddDnsName(hostname);
        request.CertificateExtensions.Add(subjectAlternativeNames.Build());
        return (request.CreateSigningRequestPem(), key.ExportPkcs8PrivateKeyPem());
    }
}

/*
 * Kerberos attestation: a document, its signature and a certificate expiry, with empty strings by
 * default.
 */
namespace Syteto.Common.DTO.EdgeController.Attestation.Kerberos;

public class KerberosAttestationDTO
{
    public string Document { get; set; } = string.Empty;
    public string Signature { get; set; } = string.Empty;
    public DateTime CertificateExpiration { get; set; }
}

/*
 * Contract for applying customer TLS, copying changed limits onto the running server, and
 * switching HTTPS to a managed certificate.
 */
namespace Syteto.AgentController.Business.Services.KestrelConfiguration;

public interface IKestrelConfigHooks
{
    void ConfigureKestrelIfCustomerManagedTlsEnabled(IKestrelServerOptionsWrapper options);
    void ConfigureKestrelOnChange(IKestrelServerOptionsWrapper options);
    void UseManagedTlsCertificate(string certificatePath, string keyPath);
}

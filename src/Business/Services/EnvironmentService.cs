/*
 * Reports "Kubernetes" when a non-empty service account token is readable, and otherwise the
 * operating system description; the health report shows this name.
 */
using System.Runtime.InteropServices;
using Syteto.AgentController.Business.Services.Clients;
using Syteto.AgentController.Business.Services.Interfaces;
namespace Syteto.AgentController.Business.Services;

public class EnvironmentService : IEnvironmentService
{
    public string GetEnvironmentName() =>
        string.IsNullOrEmpty(KubernetesClient.GetServiceAccountToken()) ? RuntimeInformation.OSDescription : "Kubernetes";
}

using Grpc.Core;
namespace Syteto.AgentController.Business.Services.Clients.Interfaces;

/// <summary>
/// Exposes a gRPC call invoker and the cluster URI it targets.
/// </summary>
public interface IGrpcChannelWrapper
{
    CallInvoker CallInvoker { get; }
    string EdgeCtrlClusterUri { get; }
}

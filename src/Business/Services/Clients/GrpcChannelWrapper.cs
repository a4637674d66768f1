/*
 * Holds the edge controller cluster URI and creates the gRPC channel lazily on first use, logging
 * when it does.
 */
using Grpc.Core;
using Grpc.Net.Client;
namespace Syteto.AgentController.Business.Services.Clients;

public class GrpcChannelWrapper : IGrpcChannelWrapper
{
    private readonly ILogger<GrpcChannelWrapper> _logger;
    private readonly Lazy<GrpcChannel> _channel;

    public GrpcChannelWrapper(ILogger<GrpcChannelWrapper> logger, Func<GrpcChannel> channelFactory, string edgeCtrlClusterUri)
    {
        _logger = logger;
        EdgeCtrlClusterUri = edgeCtrlClusterUri;
        // Lazy with its default thread safety builds the channel once even under concurrent first
        // access; if the factory throws, that exception is cached and rethrown on every later
        // access.
        _channel = new Lazy<GrpcChannel>(() =>
        {
            _logger.LogInformation("Creating the gRPC channel to {EdgeCtrlClusterUri}.", EdgeCtrlClusterUri);
            return channelFactory();
        });
    }

    public string EdgeCtrlClusterUri { get; }

    /// <summary>
    /// Each access returns a new call invoker over the same shared channel.
    /// </summary>
    public CallInvoker CallInvoker => _channel.Value.CreateCallInvoker();
}

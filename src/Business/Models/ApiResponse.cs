using System.Net;
namespace Syteto.AgentController.Business.Models;

/// <summary>
/// Carries an HTTP status code, a typed result and an optional error body.
/// </summary>
public class ApiResponse<T>
{
    public HttpStatusCode StatusCode { get; set; }
    public T? Result { get; set; }
    public GenericResponseDTO? ErrorResult { get; set; }
}

namespace Syteto.AgentController.Business.Models;

/// <summary>
/// A success-or-failure wrapper that can only be built through its two factories, because its
/// setters are private init.
/// </summary>
public class Result<T>
{
    public bool IsSuccess { get; private init; }
    public T Data { get; private init; } = default!;
    public string? ErrorMessage { get; private init; }

    public static Result<T> Success(T data) => new() { IsSuccess = true, Data = data };

    /// <summary>
    /// Leaves IsSuccess false and Data at its default, so check IsSuccess before reading Data.
    /// </summary>
    public static Result<T> Failure(string errorMessage) => new() { ErrorMessage = errorMessage };
}

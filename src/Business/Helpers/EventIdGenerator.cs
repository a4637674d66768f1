namespace Syteto.AgentController.Business.Helpers;

public static class EventIdGenerator
{
    /// <summary>
    /// Makes logging EventIds from an enum member's number and name.
    /// </summary>
    public static EventId Generate(Enum value) => new(Convert.ToInt32(value), value.ToString());
}

namespace Syteto.AgentController.Business.Helpers;

public static class PathHelper
{
    /// <summary>
    /// On Windows, a shared ProgramData subfolder that is the same for all users; elsewhere, the
    /// application's base directory.
    /// </summary>
    public static string AgentControllerPath => OperatingSystem.IsWindows()
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syteto", "AgentController")
        : AppContext.BaseDirectory;
}

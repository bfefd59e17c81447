namespace Vitals.Core.Model
{
    /// <summary>Where a startup entry is defined.</summary>
    public enum StartupSource
    {
        RunKeyUser,        // HKCU Run
        RunKeyMachine,     // HKLM Run
        StartupFolderUser, // %AppData% Startup
        StartupFolderCommon,
        LogonTask,         // scheduled task at logon
    }
}

using System.Text.Json.Serialization;
using Vitals.Core.Bench;
using Vitals.Core.Drivers;
using Vitals.Core.Explain;
using Vitals.Core.Report;
using Vitals.Core.Rules;
using Vitals.Core.Space;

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
